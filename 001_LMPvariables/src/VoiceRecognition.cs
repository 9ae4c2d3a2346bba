/*
 * Loads SRGS XML grammar files into Windows GrammarRecognizers and forwards recognized phrases to
 * a single callback. It also parses each grammar into the static Phrases list that the voice
 * window displays. Load first runs a one-time language check through a batch script. It then stops
 * and unsubscribes every cached recognizer. Finally it either reuses the cached Grammar for the
 * same full path, re-parsing its phrases, or builds, starts and caches a new one. At most one
 * recognizer is subscribed at a time, and PhraseRecognized copies each result into a
 * RecognizerData for the callback passed to the latest Load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Windows.Speech;
using CC = System.StringComparer;
using System.Linq;

public class VoiceRecognition : MonoBehaviour
{
    public delegate void RecognizerCallback(RecognizerData d);
    /// <summary>
    /// One alternative of the grammar's root rule. rules, items and tags are parallel lists:
    /// items[i] and tags[i] hold the words and tag outputs of the rule named rules[i].
    /// </summary>
    public class Phrase
    {
        public List<string> rules = new List<string>();
        public List<List<string>> items = new List<List<string>>();
        public List<List<string>> tags = new List<List<string>>();
    }
    public class RecognizerData
    {
        public bool hasSemantics;
        public string utterance = "";
        public ConfidenceLevel confidence = ConfidenceLevel.Rejected;
        public List<SemanticMeaning> semantics = new List<SemanticMeaning>();
    }
    public class Grammar
    {
        public string Path;
        public GrammarRecognizer Recognizer;
        public List<Phrase> Phrases;
    }
    /// <summary>
    /// Static, so other components see the phrases of the last successful Load. It is replaced with
    /// a new list rather than modified in place.
    /// </summary>
    public static List<Phrase> Phrases { get; protected set; } = new List<Phrase>();
    public static string GrammarPath { get; protected set; } = "";
    /// <summary>
    /// Cache keyed by full path, so loading the same file again reuses its recognizer instead of
    /// constructing a new one.
    /// </summary>
    private List<Grammar> Grammars = new List<Grammar>();
    private RecognizerCallback callback;
    private bool Initialized;
    public string LanguagesStatus { get; protected set; }
    public List<string> Installedlanguages { get; protected set; } = new List<string>();
    public string RecognizedLanguage { get; protected set; } = "";
    public bool ItalianIstalled { get; protected set; }
    private void Init()
    {
        // The flag is set even when the language check fails. Problems are reported through Error
        // only once, and loading still continues.
        if(Initialized) {
            return;
        }
        GetLanguages();
        if (LanguagesStatus != "OK")
        {
            Error(LanguagesStatus);
        }
        Initialized = true;
    }
    public void Load(string grammarPath, RecognizerCallback callback)
    {
        Init();
        // Normalised to a full path so the cache lookup matches the same file however it was
        // written.
        grammarPath = Path.GetFullPath(grammarPath);
        if (!File.Exists(grammarPath))
        {
            Error("Non trovo il file " + grammarPath );
            return;
        }

        this.callback = callback;
        // Stops and unsubscribes every cached recognizer before any is started, so only the
        // grammar being loaded feeds the callback.
        foreach (var item in Grammars)
        {
            if (item.Recognizer.IsRunning)
            {
                item.Recognizer.Stop();
            }
            item.Recognizer.OnPhraseRecognized -= PhraseRecognized;
        }
        Grammar grammar = Grammars.Find(x => x.Path == grammarPath);
        if (grammar != null)
        {
            GrammarPath = grammar.Path;
            // The phrase lists are rebuilt from the file, while the existing recognizer object is
            // reused.
            grammar.Phrases = new List<Phrase>(LoadGrammar(grammar.Path));
            Phrases = new List<Phrase>(grammar.Phrases);
            grammar.Recognizer.OnPhraseRecognized += PhraseRecognized;
            grammar.Recognizer.Start();
            return;
        }
        try
        {
            grammar = new Grammar
            {
                Path = grammarPath,
                Phrases = new List<Phrase>(LoadGrammar(grammarPath)),
                Recognizer = new GrammarRecognizer(grammarPath, ConfidenceLevel.Low),
            };
            grammar.Recognizer.OnPhraseRecognized += PhraseRecognized;
            grammar.Recognizer.Start();
            // Cached only after a successful start. If anything above throws, nothing is cached,
            // GrammarPath and Phrases keep their previous values, and no recognizer remains
            // subscribed.
            Grammars.Add(grammar);
            GrammarPath = grammar.Path;
            Phrases = new List<Phrase>(grammar.Phrases);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("VoiceRecognition Load error: " + e.Message);
        }
    }
    void Error(string msg)
    {
        UnityEngine.Debug.Log(msg);
        // Before the engine has started, the message only goes to the log.
        if (Engine.HasStarted)
        {
            Engine.Message(msg);
        }
    }
    void GetLanguages()
    {
        int exitCode=int.MaxValue;
        LanguagesStatus = "";
        string batFilePath = "./VoiceCommandFiles";
        string batFileName = "Languages";
        string batFile = Path.Combine(batFilePath, batFileName + ".bat");
        // The script is shipped as a TextAsset in Resources and written out to
        // VoiceCommandFiles/Languages.bat under the working directory before it runs.
        TextAsset asset = (TextAsset)Resources.Load(Path.GetFileNameWithoutExtension(batFileName), typeof(TextAsset));
        if (asset == null)
        {
            LanguagesStatus = "Cannot Load " + batFileName + " from Resouces";
            return;
        }
        File.WriteAllBytes(batFile, asset.bytes);
        Process process = new Process();
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.FileName = batFile;
        process.StartInfo.Arguments = "";
        process.StartInfo.WorkingDirectory = "./";
        string output=null;
        try
        {
            process.Start();
            // Reads all of stdout before WaitForExit, so the child cannot block on a full output
            // pipe.
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;
        }
        catch (Exception e)
        {
            exitCode = -1; 
            LanguagesStatus = e.ToString() ;
        }
        finally { 
            process.Dispose();
        }
        // Any nonzero code, including the -1 set for a failed start, replaces the status and skips
        // parsing.
        if (exitCode != 0)
        {
            LanguagesStatus = "Languages Process exit code = " + exitCode;
            return;
        }
        // Lines before one starting "End of Installed" count as installed languages. Scanning
        // stops at the first "RecognizedLanguage" line, whose last space-separated word is kept,
        // e.g. "RecognizedLanguage it-IT" gives "it-IT".
        bool inRecognized = true;
        foreach (string line in output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (line.StartsWith("End of Installed"))
            {
                inRecognized = false;
            }
            if (inRecognized)
            {
                if (line.StartsWith("Italian"))
                {
                    ItalianIstalled = true;
                }
                Installedlanguages.Add(line);
            }
            if (line.StartsWith("RecognizedLanguage"))
            {
                string[] l = line.Split(' ');
                RecognizedLanguage = l[l.Length - 1];
                break;
            }
        }
        // The Italian check comes first. An empty RecognizedLanguage passes the next check, while
        // "en-US" fails it and "it-IT" passes.
        if (!ItalianIstalled)
        {
            LanguagesStatus = "Italian language not installed";
            return;
        }
        if (RecognizedLanguage.Length > 0 && !RecognizedLanguage.EndsWith("IT"))
        {
            LanguagesStatus = "Please choose Italian language as Speech Language";
            return;
        }
        LanguagesStatus = "OK";
    }
    void PhraseRecognized(PhraseRecognizedEventArgs args)
    {
        RecognizerData data = new RecognizerData
        {
            utterance = args.text,
            confidence = args.confidence,
            hasSemantics = args.semanticMeanings != null
        };
        // Meanings are copied only when present; otherwise semantics stays an empty list.
        if(data.hasSemantics) {
            foreach (SemanticMeaning v in args.semanticMeanings) {
                data.semantics.Add(v);
            }
        }
        // With no callback set, the result is dropped.
        callback?.Invoke(data);
    }
    List<Phrase> LoadGrammar(string grammarFile)
    {
        string root;
        List<Phrase> Phrases = new List<Phrase>();
        XElement xml = Engine.xml.LoadXML(grammarFile, false);
        // A file that fails to load, or has no root attribute, yields an empty phrase list.
        if (xml == null)
        {
            return Phrases;
        }
        XAttribute rootAttrib = xml.Attribute("root");
        if (rootAttrib == null)
        {
            return Phrases;
        }

        root = rootAttrib.Value;
        // The namespace is kept so element lookups match the grammar's default namespace.
        XNamespace ns = xml.Name.Namespace;
        // parsing rules
        var startRule = xml.Elements(ns + "rule").Where(x => x.Attribute("id").Value == root).FirstOrDefault();
        // Each item of the root rule's one-of becomes one phrase, named by the rulerefs anywhere
        // inside it, with "#name" stored as "name". Items without a ruleref are skipped, and a
        // ruleref without a uri adds nothing, so the three lists stay the same length.
        var rules = startRule.Element(ns + "one-of").Elements(ns + "item");
        foreach (var rule in rules)
        {
            var items = rule.Descendants().Where(x => x.Name.LocalName == "ruleref");
            if (items.Count() == 0)
            {
                continue;
            }
            Phrase phrase = new Phrase();
            foreach (var item in items)
            {
                XAttribute uri=item.Attribute("uri");
                if(uri != null)
                {
                    phrase.rules.Add(uri.Value.Replace("#", ""));
                    phrase.items.Add(new List<string>());
                    phrase.tags.Add(new List<string>());
                }
            }
            Phrases.Add(phrase);
        }

        // parsing items
        var groups = xml.Elements(ns + "rule").Where(x => x.Attribute("id").Value != root);
        // Every non-root rule is a group whose items supply the words for phrases that reference
        // it by id.
        foreach (var group in groups)
        {
            string name = group.Attribute("id").Value;
            List<string> values = new List<string>();
            List<string> tags = new List<string>();
            var items = group.Descendants().Where(x => x.Name.LocalName == "item");
            foreach (var item in items)
            {
                var tag = item.Descendants().Where(x => x.Name.LocalName == "tag").FirstOrDefault();
                if(tag != null)
                {
                    // Strips the output wrapper, e.g. out="open"; becomes open. The tag is then
                    // removed from the tree, so item.Value below excludes the tag text.
                    string s = tag.Value.Replace("out=\"", "").Replace("\";", "");
                    tags.Add(s);
                    tag.Remove();
                } 
                else
                {
                    // An empty entry keeps tags aligned one-to-one with values.
                    tags.Add("");
                }
                values.Add(item.Value);
            }
            foreach (Phrase phrase in Phrases)
            {
                int index = phrase.rules.FindIndex(x => x == name);
                if(index >= 0)
                {
                    // Each phrase gets its own copies. FindIndex fills only the first slot with
                    // that name, and rules matched by no group keep empty lists.
                    phrase.items[index] = new List<string>(values);
                    phrase.tags[index] = new List<string>(tags);
                }
            }
        }
        return Phrases;
    }
    void Update()
    {
    }
}
