using System.IO;
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

public class XmlManager
{

    public XmlManager()
    {
        // On Android the streaming assets live inside the package, so they are addressed with a
        // jar:file URL.
        if (Application.platform == RuntimePlatform.Android)
        {
            resourcePath = "jar:file://" + Application.dataPath + "!/assets/";
            return;
        }
        resourcePath = Application.dataPath + "/StreamingAssets/";
    }


    public string error { get; protected set; }
    public bool showError = false;

    string resourcePath = "";



    #region xmlManipulation

    /// <summary>
    /// Always returns null, so callers can write "return LoadError(...)".
    /// </summary>
    public XElement LoadError(string msg)
    {
        error += msg + "\n";
        if (showError)
        {
            Debug.LogError(msg);
        }

        return (null);
    }


    /// <summary>
    /// Carica un file XML, partendo da folder di risorse, o da file esterno
    /// </summary>
    /// <param name="file">File da caricare</param>
    /// <returns>XElement generato</returns>
    public XElement LoadXML(string file)
    {
        // An empty name returns null and leaves error as the previous call left it.
        if (file.Length == 0)
            return null;

        // The disk attempt runs silently, so a file that exists only in resources logs nothing.
        // Messages from both attempts still accumulate in error.
        error = "";
        showError = false;
        XElement res = LoadXML(file, false);
        // showError stays true after this call, so a value set before calling here does not last.
        showError = true;

        if (res==null)
        {
            /* Non riesco a caricare il file, provo a cercarlo nelle risorse dell'applicazione */
            res = LoadXML(file, true);
        }

        return (res);

    }


    /// <summary>
    /// Carica un file XML, partendo da folder di risorse, o da file esterno
    /// </summary>
    /// <param name="file">File da caricare</param>
    /// <param name="fromResouces">True se emoi carica dalle risorse dell'applicativo</param>
    /// <returns>XElement generato</returns>
    public XElement LoadXML(string file, bool fromResouces)
    {
        /* ### Parametri in ingresso non correttti, non posso procedere */
        if (file == null)
            return LoadError("Non posso caricare un file nullo!");

        XElement originalXmlFile = null;

        /* ### Carico il file che mi è stato passato,
         *     se devo caricarlo dalle risorse, cerco il file che finisce con l'xml passato
         *     altrimenti carico il file passato
         */
        if (fromResouces)
        {

            TextAsset txtAsset = GetFromResource(file);
            if (txtAsset == null)
            {
                return LoadError("Non trovo il file " + file);
            }
            try
            {
                // Text before an XML declaration makes Parse throw, so surrounding whitespace is
                // trimmed first.
                originalXmlFile = XElement.Parse(txtAsset.text.Trim());
            }
            catch (Exception e)
            {
                string msg = "LoadXML(" + file + "): ";
                if (e != null)
                    msg += e.Message;
                return LoadError(msg);
            }

        }
        else
        {

            try
            {
                // Base URI and line info are kept only for files read from disk; parsed resource
                // text has neither.
                originalXmlFile = XElement.Load(file, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
            }
            catch (Exception e)
            {
                string msg = "LoadXML(" + file + "): ";
                if (e != null)
                    msg += e.Message;
                return LoadError(msg);
            }
        }

        /* ### Salvo il percorso del file xml nel caso debba caricare qualcosa da una posizione relativa */
        string directory = Path.GetDirectoryName(file);
        directory = directory.Replace("\\", "//");

        /* ### Namespace per caricare tag di file aggiuntivi */
        XNamespace ns = originalXmlFile.Name.Namespace;
        // The first pass takes only elements in the XInclude namespace.
        var allIncludes = from el in originalXmlFile.Descendants()
                          where el.Name.Namespace == "http://www.w3.org/2001/XInclude"
                          select el;

        XElement newFile = null;
        /* ### Ciclo al riempimento sulle variabili include di file xml aggiuntivi */
        while (allIncludes.Count() > 0)                                 /* Ciclo fino a che ci sono include da inserire nell'xml */
        {

            foreach (var item in allIncludes.ToList())                  /* Carico i file trovati negli include */
            {
                string source;

                if (fromResouces)                                       /* ... se li carico dalle risorse */
                {

                    // Only the file name of href counts here: "parts/enemies.xml" becomes
                    // "enemies", then "XML/enemies" if the root lookup fails.
                    string resourceName = Path.GetFileNameWithoutExtension(item.Attribute("href").Value);
                    TextAsset resource = (TextAsset)Resources.Load(resourceName, typeof(TextAsset));
                    if (resource == null)
                    {
                        resourceName = "XML/" + resourceName;
                    }
                    source = resourceName;

                    resource = (TextAsset)Resources.Load(resourceName, typeof(TextAsset));
                    if (resource == null)
                    {
                        return LoadError("Non trovo il file " + resourceName);
                    }

                    try
                    {
                        newFile = XElement.Parse(resource.text.Trim());
                    }
                    catch (Exception e)
                    {
                        string msg = "LoadXML(" + resourceName + "): ";
                        if (e != null)
                            msg += e.Message;
                        return LoadError(msg);
                    }
                }
                else                                                    /* ... se li carico da file esterno */
                {
                    // Includes are resolved against the directory of the file passed in, also for
                    // includes nested in included files.
                    string path = directory.Length > 0 ? directory + "/" + item.Attribute("href").Value : item.Attribute("href").Value;
                    source = path;
                    try
                    {
                        newFile = XElement.Load(path, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
                    }
                    catch (Exception e)
                    {
                        string msg = "LoadXML(" + path + "): ";
                        if (e != null)
                            msg += e.Message;
                        return LoadError(msg);
                    }
                }


                /* ### Per ogni file caricato... */
                /* Cambio il riferimento del namespace xml del file caricato con quello del file che l'ha chiamato,
                 * questo mi permette di nominare gli elementi dell'xml aggiunto come quella precedente
                 */
                foreach (var el in newFile.Descendants())               /* Per ogni elemento nel file caricato */
                {
                    XAttribute attr = el.Attribute("xmlns");            /* Cerco l'attributo xmlns */
                    if (attr != null)
                        attr.SetValue(ns.NamespaceName);                /* ... e imposto il valore con quello del file chiamante */
                    el.Name = ns + el.Name.LocalName;
                }

                XElement newEl = null;

                var xpointer = item.Attribute("xpointer");              /* Se l'include prevede che venga caricata una variabile specifica del file */
                if (xpointer != null)
                {
                    // The first element in document order whose plain id attribute equals the
                    // xpointer text wins, and the included root itself is checked too.
                    newEl = (from el in newFile.DescendantsAndSelf()    /* Cerco l'elemento all'interno del file */
                             where el.Attribute("id") != null &&
                                        el.Attribute("id").Value == xpointer.Value
                             select el).FirstOrDefault();
                    if (newEl != null)                                  /* ... se lo trovo lo sostituisco al riferimento */
                    {
                        // Only the children of the element with the matching id are inserted, not
                        // that element itself. With xpointer="enemies" and <group
                        // id="enemies"><e/><e/></group>, the two <e/> elements replace the
                        // include.
                        item.ReplaceWith(newEl.Elements());
                    }
                    else
                    {
                        string msg = "LoadXML(" + source + "):";
                        msg += " non trovo l'ID " + xpointer.Value;
                        msg += " nel file " + item.FirstAttribute.Value;

                        return LoadError(msg);
                    }
                }
                else  /* Sostituisco il riferimento con l'xml caricato, la root del file, quindi, viene eliminata */
                    item.ReplaceWith(newFile.Elements());
            }
            /* Cerco ulteriori riferimenti all'interno del file all'xml passato */
            allIncludes = from el in originalXmlFile.Descendants()
                          where el.Name.LocalName == "include"
                          select el;
        }

        return (originalXmlFile);
    }
    #endregion

    #region Utility
    public TextAsset GetFromResource(string file)
    {
        // Directory and extension are stripped: "Config/levels.xml" is looked up as "levels", then
        // as "XML/levels".
        file = Path.GetFileNameWithoutExtension(file);
        TextAsset resource = (TextAsset)Resources.Load(file, typeof(TextAsset));
        if (resource == null)
        {
            file = "XML/" + file;
            resource = (TextAsset)Resources.Load(file, typeof(TextAsset));
        }

        return resource;
    }


    public XElement getElementFromRoot(XElement rootElement, string elementName)
    {
        // Matches on local name only, so any namespace fits; the root is checked first.
        XElement el = (from e in rootElement.DescendantsAndSelf()
                       where e.Name.LocalName == elementName
                       select e).FirstOrDefault();
        return el;
    }

    /// <summary>
    /// Value joins the text of all descendants; null means no element with that name.
    /// </summary>
    public string getFileFromElement(XElement rootElement, string elementName)
    {
        XElement el = getElementFromRoot(rootElement, elementName);
        if (el != null)
            return el.Value;
        return null;
    }


    #endregion

    #region NonUsate
    public void UpdateXml(string file)
    {
        var xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(file);

        foreach (XmlNode titleBlock in xmlDocument.SelectNodes("Stuff"))
        {
            XmlNode contentNode = titleBlock.SelectSingleNode("Content");
            XmlNode renamedNode = xmlDocument.CreateElement(contentNode.Name + titleBlock.Name);
            titleBlock.InsertBefore(renamedNode, contentNode);
            titleBlock.RemoveChild(contentNode);//toss the old unwanted node
        }

    }
    #endregion
}
