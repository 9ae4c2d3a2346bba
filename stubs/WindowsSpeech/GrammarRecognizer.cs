// Stand-in for Unity's UnityEngine.Windows.Speech: a grammar recognizer that hears the start's `say` text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High, Medium, Low, Rejected }

    public struct SemanticMeaning
    {
        public string key;
        public string[] values;
    }

    /// <summary>
    /// Unity's struct also carries phraseStartTime and phraseDuration, but this stub has neither.
    /// </summary>
    public struct PhraseRecognizedEventArgs
    {
        public readonly ConfidenceLevel confidence;
        public readonly SemanticMeaning[] semanticMeanings;
        public readonly string text;

        internal PhraseRecognizedEventArgs(string text, ConfidenceLevel confidence, SemanticMeaning[] semanticMeanings)
        {
            this.text = text;
            this.confidence = confidence;
            this.semanticMeanings = semanticMeanings;
        }
    }

    /// <summary>
    /// While running, hears each `say` line (one a frame, before the frame) and raises
    /// OnPhraseRecognized when the text fits the grammar; a fit is heard with high confidence.
    /// </summary>
    public abstract class PhraseRecognizer : IDisposable
    {
        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

        static readonly List<PhraseRecognizer> running = new List<PhraseRecognizer>();
        readonly ConfidenceLevel minimumConfidence;

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        protected PhraseRecognizer(ConfidenceLevel minimumConfidence)
        {
            this.minimumConfidence = minimumConfidence;
        }

        public bool IsRunning => running.Contains(this);

        public virtual void Start()
        {
            if (!IsRunning)
                running.Add(this);
        }

        public void Stop() => running.Remove(this);

        public void Dispose() => Stop();

        /// <summary>The text as recognized, or null when it does not fit.</summary>
        protected abstract PhraseRecognizedEventArgs? Recognize(string text);

        [ModuleInitializer]
        internal static void Hook()
        {
            Runtime.BeforeFrame += Listen;
            Runtime.OnReset += () => running.Clear();
        }

        static void Listen()
        {
            if (running.Count == 0 || Prompts.Speech.Count == 0)
                return;
            string text = Prompts.Speech.Dequeue();
            bool heard = false;
            foreach (var r in running.ToList())
            {
                var args = r.Recognize(text);
                if (args == null || args.Value.confidence > r.minimumConfidence)
                    continue;
                heard = true;
                Runtime.Log("[speech] heard \"" + text + "\": "
                    + string.Join(", ", args.Value.semanticMeanings.Select(m => m.key + "=" + string.Join("|", m.values))));
                r.OnPhraseRecognized?.Invoke(args.Value);
            }
            if (!heard)
                Runtime.Log("[speech] \"" + text + "\" not recognized");
        }
    }

    /// <summary>Recognizes the phrases of an SRGS grammar file, read again each time it starts.</summary>
    public class GrammarRecognizer : PhraseRecognizer
    {
        SrgsGrammar grammar;

        public string GrammarFilePath { get; }

        public GrammarRecognizer(string grammarFilePath, ConfidenceLevel minimumConfidence = ConfidenceLevel.Medium) : base(minimumConfidence)
        {
            GrammarFilePath = grammarFilePath;
            grammar = SrgsGrammar.Load(grammarFilePath);
        }

        public override void Start()
        {
            grammar = SrgsGrammar.Load(GrammarFilePath);
            base.Start();
        }

        protected override PhraseRecognizedEventArgs? Recognize(string text)
        {
            var meanings = grammar.Match(text);
            if (meanings == null)
                return null;
            return new PhraseRecognizedEventArgs(text, ConfidenceLevel.High, meanings);
        }
    }
}
