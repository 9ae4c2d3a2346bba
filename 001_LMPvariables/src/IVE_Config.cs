/*
 * Keeps the app settings in a static Impostazioni object, read from settings.json in Unity's
 * persistent data folder. Load replaces the built-in values with the file contents if the file
 * exists, then Default fills in any field the file left empty or zero.
 */
using UnityEngine;

public class IVE_Config
{
    // MUST BE STATIC
    public static string SettingFile {get;protected set;} = Application.persistentDataPath+"/settings.json";
    public static Impostazioni Settings {get; protected set;} = new Impostazioni();

    /// <summary>
    /// Default runs whether or not the file exists, so missing values fall back to the built-in
    /// ones.
    /// </summary>
    public static void Load()
    {
        // file exists
        if (System.IO.File.Exists(SettingFile))
        {
            string json = "";
            using (System.IO.StreamReader r = new System.IO.StreamReader(SettingFile))
            {
                string line = r.ReadLine();
                while (line != null)
                {
                    // Lines are joined without line breaks, which JSON parsing ignores between
                    // tokens.
                    json += line;
                    line = r.ReadLine();
                }
            }

            // JsonUtility fills only public fields, so the private default_* values never come
            // from the file.
            Settings = JsonUtility.FromJson<Impostazioni>(json);
        }

        // fix default
        Settings.Default();
    }

    // MUST BE PUBLIC
    public class Impostazioni
    {
        private readonly string default_key = "YOUR_SPEECH_SERVICE_KEY";
        private readonly string default_region = "eastus";
        private readonly float default_tempoattesa = 4;
        private readonly float default_temposilenzio = 2;
        public string key = "";
        public string region = "";
        public int calorie;
        public float tempoattesa;
        public float temposilenzio;

        public Impostazioni() { Default(); }

        /// <summary>
        /// Replaces only empty strings and zero floats, so a 0 in the file for tempoattesa or
        /// temposilenzio cannot be kept; calorie has no fallback.
        /// </summary>
        public void Default()
        {
            if (key.Length == 0)
                key = default_key;
            if (region.Length == 0)
                region = default_region;
            if (tempoattesa == 0)
                tempoattesa = default_tempoattesa;
            if (temposilenzio == 0)
                temposilenzio = default_temposilenzio;
        }
    }
}
