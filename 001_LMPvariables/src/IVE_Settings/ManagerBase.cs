/*
 * Keeps a list of scenes read from an XML file, and keeps that XML tree in step with edits so it
 * can be written back. Load turns each scene element into Scene objects (items, carousels, views,
 * timelines, splines); along the way it moves loose children into section wrappers and adds
 * missing camera and view elements. Init then connects carousels, animators, activables, splines
 * and timelines, builds one voice-grammar file per scene when the Voice component is on, and
 * switches to scene 0. currentScene is the shared cursor that most methods index Scenes with, so
 * scene and view changes must leave it valid. Save and SaveAs write rootElement back out, either
 * to xmlFile or to another path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using UnityEngine;
using Event = IVE_Settings.Event;

namespace IVE_Settings
{
    [Serializable]
    public class ManagerBase
    {
        #region VAR
        /// <summary>
        /// Holds the full path that LoadXml resolved, and Save writes to it. LoadXml sets it even
        /// when loading fails, and it stays empty until a load has run.
        /// </summary>
        public string xmlFile { get; protected set; } = "";
        /// <summary>
        /// The root element of the loaded file, or a new empty "Scenes" element when loading
        /// failed. Every Get...Element lookup searches under it, so changing a returned element
        /// changes what Save writes.
        /// </summary>
        public XElement rootElement { get; protected set; }
        /// <summary>
        /// Order matters. Init shows index 0, new scenes are appended at the end, and currentScene
        /// is an index into this list.
        /// </summary>
        public List<Scene> Scenes = new List<Scene>();
        /// <summary>
        /// -1 means no scene is shown, which makes SetScene do a full switch even to index 0.
        /// GetCurrentScene returns null outside 0..Count-1, but many methods read
        /// Scenes[currentScene] directly and need a valid index.
        /// </summary>
        public int currentScene = 0;
        public delegate void OnSetSceneCallback(Scene s);
        /// <summary>
        /// Static, so every instance shares it. SetScene invokes it without a null check after each
        /// real switch, so a handler must be attached before the first such switch.
        /// </summary>
        public static OnSetSceneCallback OnChangeScene;
        #endregion
        #region VOICE COMMAND
        /// <summary>
        /// A relative path, resolved against the working directory. When Voice is on, Init deletes
        /// and recreates this folder, so everything stored in it is rebuilt on each Init.
        /// </summary>
        public string voiceDir { get; protected set; } = "VoiceCommandFiles";
        #endregion
        #region INIT
        /// <summary>
        /// Must run after Load has filled Scenes. With setScene false, currentScene is left where
        /// the voice loop stopped, which is the last index when Voice is on and the value Load left
        /// otherwise.
        /// </summary>
        public virtual void Init(bool setScene = true)
        {
            //scorre le scene
            foreach (Scene s in Scenes)
            {
                //scorre i carousel
                foreach (Carousel carousel in s.carouselList)
                {
                    //carica l'indice di partenza
                    CarouselConfig config = carousel.GetCurrentConfig();
                    // Each carousel wheel starts on the starting item and step time of its current
                    // config, before any scene is shown.
                    carousel.WheelCarousel.Scroll.SetObject(config.startingItem);
                    //setta anche il passo
                    carousel.WheelCarousel.Controller.SecondsPerStep = config.steptime;
                }
                //item
                foreach (Item object3d in s.object3dList)
                {
                    // Only 3D-object items are passed here. Animators from the whole item
                    // hierarchy and activables from the item's root go into the scene's lists.
                    AddAnimation(s, object3d);
                    AddActivable(s, object3d);
                }
                foreach (Spline spline in s.Splines)
                {
                    // Splines and timelines each receive the scene they belong to.
                    spline.Init(s);
                }
                foreach (Timeline eventschain in s.Timelines)
                {
                    eventschain.Init(s, true);
                }
            }
            //se viene utilizzato il voice command, crea il file se non esiste
            if (IVE_Main.Components.Enabled("Voice"))
            {
                if (Directory.Exists(voiceDir))
                {
                    // The recursive delete clears the grammar files from earlier runs, so each
                    // scene's file is rebuilt from its current contents.
                    Directory.Delete(voiceDir, true);
                }
                Directory.CreateDirectory(voiceDir);
                //per ogni scena
                for (int i = 0; i < Scenes.Count; i++)
                {
                    // The voice helpers (GetVoiceCommandOneOf, SaveVoiceCommandFile,
                    // GetCurrentVoiceCommandFile) all read Scenes[currentScene], so the cursor has
                    // to move with the loop. Otherwise the entries would land in another scene's
                    // grammar.
                    currentScene = i;
                    Scene s = Scenes[i];
                    // For example, scene id "Hall" gives VoiceCommandFiles/Hall.xml.
                    string vpath = Path.Combine(voiceDir, s.id + ".xml");
                    s.voiceRootElement = Engine.xml.LoadXML(vpath, false);
                    // A null result from LoadXML hands the path to the scene's CreateVoiceFile.
                    // The steps below then work on that scene's voiceRootElement.
                    if (s.voiceRootElement == null)
                    {
                        s.CreateVoiceFile(vpath);
                    }
                    // Removes the tagged entries from the four rules and saves, so the entries
                    // added next come only from what the scene holds now.
                    VoiceCommandClear();
                    //se ci sono piu` viste aggiunge una regola che contempla i loro nomi
                    foreach (View v in s.viewList)
                    {
                        // Each view id is added to the NomeVista rule, with the id used both as
                        // the spoken word and inside the tag.
                        AddVoiceCommand("NomeVista", v.id);
                    }
                    //scorre gli item, aggiungendoli alle regole
                    foreach (Item item in s.object3dList)
                    {
                        // The item overload picks OggettoScena or OggettoCarousel from parentType
                        // and skips DATABASE items whose directory name is "Scene".
                        AddVoiceCommand(item);
                    }
                    foreach (Carousel carousel in s.carouselList)
                    {
                        foreach (Item item in carousel.itemList)
                        {
                            AddVoiceCommand(item);
                        }
                    }
                    //scorre le animazioni
                    foreach (IVE_AnimatorManager animator in s.animationList)
                    {
                        // Animator names, timeline ids and spline ids share the OggettoAnimazione
                        // rule. Entries are matched by tag, so an animator and a timeline with the
                        // same name produce a single entry.
                        AddVoiceCommand("OggettoAnimazione", animator.name);
                    }
                    //scorre le timeline
                    foreach (Timeline eventschain in s.Timelines)
                    {
                        AddVoiceCommand("OggettoAnimazione", eventschain.id);
                    }
                    //scorre gli spline
                    foreach (Spline spline in s.Splines)
                    {
                        AddVoiceCommand("OggettoAnimazione", spline.id);
                    }
                    // One save per scene, written to that scene's own file.
                    SaveVoiceCommandFile();
                }
            }
            if (setScene)
            {
                // Setting -1 first keeps SetScene(0) from taking its "already current" shortcut
                // when the cursor is already 0, so scene 0 is fully reset, initialised and shown.
                currentScene = -1;
                //imposta la scena iniziale
                SetScene(0);
            }
        }
        //quando ci sono altri pulsanti persistenti
        public void Disable()
        {
            //scorre le scene
            foreach (Scene s in Scenes)
            {
                // Hides every scene root without resetting anything or moving currentScene. A
                // later SetScene to another index shows a scene again, but SetScene to the current
                // index returns early and leaves it hidden.
                s.Go.SetActive(false);
            }
        }
        #endregion
        #region COPY
        /// <summary>
        /// Copies only the file path and the XML tree. Scenes, currentScene and the voice state of
        /// this instance are left untouched.
        /// </summary>
        public void CopyFrom(Manager other)
        {
            xmlFile = other.xmlFile;
            // The XElement copy constructor clones the whole subtree, so later edits to either
            // tree do not affect the other.
            rootElement = new XElement(other.rootElement);
        }
        #endregion
        #region SCENE
        //aggiunge una scena
        public Scene AddScene(string id)
        {
            // A duplicate id returns null and changes neither the list nor the XML. The new scene
            // is added but not switched to.
            Scene ret = GetSceneById(id);
            if (ret != null)
            {
                return null;
            }
            ret = new Scene(id);
            // A new scene starts with one default-named view, because RemoveView, SetView and
            // GetCurrentView expect viewList to be non-empty.
            View view = new View(ret.ViewDefaultName(), ret.Views.transform);
            ret.viewList.Add(view);
            //nella lista di scene effettua anche il binding delle scene
            Scenes.Add(ret);
            //XML
            XElement scene = new XElement("scene", new XAttribute("id", ret.id));
            XElement views = new XElement("Views");
            XElement v = new XElement("view", new XAttribute("id", view.id));
            // SetCurrent records the live camera pose, and its element becomes the new view's
            // camera child.
            Camera c = new Camera();
            c.SetCurrent();
            v.Add(c.GetElement());
            //XML
            views.Add(v);
            scene.Add(views);
            // The new scene element goes right after the last existing scene element, so scene
            // order in the file follows the order of Scenes. When there is no scene element yet,
            // it is appended to the root.
            XElement last = rootElement.Elements("scene").LastOrDefault();
            if (last != null) last.AddAfterSelf(scene); else rootElement.Add(scene);
            return ret;
        }

        //rimuovere una scena
        public bool RemoveScene(string id)
        {
            //se ha una scena sola non può eliminare la scena
            if (Scenes.Count <= 1)
            {
                // Refusing to remove the last scene keeps currentScene able to point at something.
                Engine.Message("Could not remove the last scene in IVE");
                return false;
            }
            //sistema l'xml
            XElement scene = GetSceneElement(id);
            // The XML and the runtime list are cleaned up separately, so an id found in only one
            // of them is still removed from that one.
            if (scene != null)
            {
                scene.Remove();
            }
            //torna alla scena iniziale
            int j = Scenes.FindIndex(x => x.id == id);
            if (j >= 0)
            {
                // Unity's Destroy takes effect at the end of the frame, while the list entry goes
                // away at once.
                UnityEngine.Object.Destroy(Scenes[j].Go);
                Scenes.RemoveAt(j);
                // A scene removed before the shown one moves the shown one down a place. When the
                // shown scene itself goes, its index holds the following scene, or lies past the
                // end, which SetScene wraps back to 0; -1 first makes SetScene do the full switch,
                // as Init does.
                if (j < currentScene)
                {
                    currentScene--;
                }
                else if (j == currentScene)
                {
                    currentScene = -1;
                }
                // With scenes A, B, C and C shown (index 2): removing A gives currentScene 1, and
                // SetScene(1) returns C unchanged. Removing C itself gives -1 and then
                // SetScene(2), which wraps to 0 and shows A.
                SetScene(currentScene < 0 ? j : currentScene);
            }
            return true;
        }

        //aggiunge una vista alla scena corrente
        public View AddView(string id)
        {
            // Works only on the current scene. An existing id returns that view and adds no XML. A
            // new view is added but not shown.
            List<View> viewList = Scenes[currentScene].viewList;
            //se esiste lo ritorna
            View v = viewList.Find(x => x.id == id);
            if (v != null)
            {
                return v;
            }
            v = new View(id, Scenes[currentScene].Views.transform);
            viewList.Add(v);
            //xml
            XElement view = new XElement("view", new XAttribute("id", id));
            Camera c = new Camera();
            c.SetCurrent();
            view.Add(c.GetElement());
            // Expects the current scene element to have a Views child. Load creates one through
            // GetElements and AddScene writes one.
            GetCurrentSceneElement().Element("Views").Add(view);
            return v;
        }

        //rimuove una vista alla scena corrente
        public bool RemoveView(string id)
        {
            // Removal happens in the current scene only. Views are matched by id in both the XML
            // and the list.
            List<View> viewList = Scenes[currentScene].viewList;
            //se ha una vista sola non può eliminare la vista
            if (viewList.Count <= 1)
            {
                Engine.Message("Could not remove the last view in scene");
                return false;
            }
            //sistema l'xml
            XElement view = GetViewElement(id);
            if (view != null)
            {
                view.Remove();
            }
            //torna alla prima vista
            int j = viewList.FindIndex(x => x.id == id);
            if (j >= 0)
            {
                viewList.RemoveAt(j);
                // SetView is given the stored index. Example with views 0..2 and view 2 shown:
                // removing view 2 leaves index 2, which wraps to 0. Removing view 0 leaves index 2
                // pointing past the end, so it also wraps to 0.
                SetView(Scenes[currentScene].currentView, true);
            }
            return true;
        }

        //aggiunge un item alla lista delle animazioni
        public void AddAnimation(Scene s, Item item)
        {
            // Every animator in the item's hierarchy, not only on its root, is registered with the
            // scene, which is still hidden when Init runs.
            IVE_AnimatorManager[] list = item.go.GetComponentsInChildren<IVE_AnimatorManager>(true);
            foreach (IVE_AnimatorManager n in list)
            {
                s.animationList.Add(n);
            }
        }

        //rimuove un item dalla lista delle animazioni
        public void RemoveAnimation(Scene s, Item item)
        {
            // Unity's bool conversion is false for both null and destroyed objects, so items
            // already destroyed are skipped.
            if (!item.go)
            {
                return;
            }
            // Without the true argument, GetComponentsInChildren returns only components on active
            // objects.
            IVE_AnimatorManager[] list = item.go.GetComponentsInChildren<IVE_AnimatorManager>();
            foreach (IVE_AnimatorManager n in list)
            {
                s.animationList.Remove(n);
            }
        }

        //aggiunge gli elementi attivabili
        public void AddActivable(Scene s, Item item)
        {
            // Activables come only from an IVE_ActivateManager on the item's root object, not from
            // its children.
            IVE_ActivateManager activableManager = item.go.GetComponent<IVE_ActivateManager>();
            if (activableManager)
            {
                foreach (IVE_Activate a in activableManager.ActivableList)
                {
                    s.activableList.Add(a);
                }
            }
        }

        //rimuove gli elementi attivbili
        public void RemoveActivable(Scene s, Item item)
        {
            if (!item.go)
            {
                return;
            }
            IVE_ActivateManager activableManager = item.go.GetComponent<IVE_ActivateManager>();
            if (activableManager)
            {
                foreach (IVE_Activate a in activableManager.ActivableList)
                {
                    s.activableList.Remove(a);
                }
            }
        }

        //ritorna una scena dato il nome
        public Scene GetSceneById(string id)
        {
            // List.Find returns the first scene with this id, or null when there is none.
            return Scenes.Find(x => x.id == id);
        }

        //ritorna l'indice di una scena
        public int GetSceneIndexById(string id)
        {
            return Scenes.FindIndex(x => x.id == id);
        }

        //ritorna la lista delle scene corrente
        public List<Scene> GetScenes()
        {
            // Returns the live list, so changes made through it bypass the XML tree.
            return Scenes;
        }

        //ritorna la scena corrente
        public Scene GetCurrentScene()
        {
            //se ha un errore
            if (currentScene < 0 || Scenes.Count <= currentScene)
            {
                // Covers -1, which RemoveScene and Init set before calling SetScene, as well as an
                // index left past the end.
                return null;
            }
            return Scenes[currentScene];
        }

        //ritorna la vista corrente
        public View GetCurrentView()
        {
            Scene s = GetCurrentScene();
            //se ha un errore
            if (s == null || s.currentView < 0 || s.viewList.Count <= s.currentView)
            {
                // Returns null when there is no current scene or its currentView is out of range.
                return null;
            }
            return s.viewList[s.currentView];
        }

        //ritorna l'indice di una vista in una scena
        public int GetViewIndexById(string sceneId, string viewId)
        {
            // -1 stands for a missing scene as well as a missing view.
            Scene s = GetSceneById(sceneId);
            if (s == null)
            {
                return -1;
            }
            return s.viewList.FindIndex(x => x.id == viewId);
        }

        //ritorna un oggetto carousel
        public Carousel GetCarouselById(string sceneId, string carouselId)
        {
            Scene s = GetSceneById(sceneId);
            if (s == null)
            {
                return null;
            }
            // Looks up the runtime Carousel object, not its XML element.
            return s.carouselList.Find(x => x.id == carouselId);
        }

        //ritorna il carousel della wheel corrente
        public InfiniteWheel.Carousel GetCurrentWheelCarousel()
        {
            Scene s = GetCurrentScene();
            if (s != null)
            {
                // The scene decides which carousel is current.
                return s.GetCurrentWheelCarousel();
            }
            return null;
        }

        //ritorna il carousel corrente
        public Carousel GetCurrentCarousel()
        {
            Scene s = GetCurrentScene();
            if (s != null)
            {
                return s.GetCurrentCarousel();
            }
            return null;
        }

        //ritorna la configurazione del carousel corrente
        public CarouselConfig GetCurrentCarouselConfig()
        {
            Scene s = GetCurrentScene();
            if (s != null)
            {
                return s.GetCurrentConfig();
            }
            return null;
        }

        //ritorna il nome del file con la grammatica della scena corrente
        public string GetCurrentVoiceCommandFile()
        {
            // Indexes Scenes directly, so currentScene must be valid. The name follows the scene's
            // current id.
            return Path.Combine(voiceDir, Scenes[currentScene].id + ".xml");
        }
        #endregion
        #region VIEW
        //imposta il nome di una scena
        public void SetSceneName(string oldId, string newId)
        {
            //imposta l'xml definitivo
            XElement scene = GetSceneElement(oldId);
            // Renames the scene element's id and then the runtime scene. GetSceneById(oldId) must
            // find a scene, because s is used without a check. The voice file name follows the new
            // id from then on.
            if (scene != null)
            {
                XAttribute id = scene.Attribute("id");
                if (id != null)
                {
                    id.SetValue(newId);
                }
            }
            Scene s = GetSceneById(oldId);
            //imposta l'id del camera set
            s.id = newId;
            if (s.Go != null)
            {
                // The scene's root object is renamed too, so it matches the id.
                s.Go.name = newId;
            }
        }

        //imposta il nome della vista corrente
        public void SetViewName(string oldId, string newId)
        {
            // Needs a current scene, since its id is read directly.
            SetViewName(GetCurrentScene().id, oldId, newId);
        }

        //imposta il nome di una vista
        public void SetViewName(string sceneId, string oldId, string newId)
        {
            //imposta l'xml definitivo
            XElement view = GetViewElement(sceneId, oldId);
            // The XML attribute and the View's id are renamed separately, so an id found in only
            // one of them is still renamed there.
            if (view != null)
            {
                XAttribute id = view.Attribute("id");
                if (id != null)
                {
                    id.SetValue(newId);
                }
            }
            // sceneId must name an existing scene.
            List<View> viewList = GetSceneById(sceneId).viewList;
            View v = viewList.Find(x => x.id == oldId);
            if (v != null)
            {
                v.id = newId;
            }
        }

        //imposta la vista passando l'indice o il nome
        public View SetView(string v)
        {
            // An unknown id returns null and leaves the current view as it is.
            int r = Scenes[currentScene].viewList.FindIndex((View x) => x.id == v);
            if (r < 0)
            {
                return null;
            }
            return SetView(r);
        }

        /// <summary>
        /// Any negative index becomes the last view and any index past the end becomes 0. With 3
        /// views, PreviousView from 0 passes -1 and lands on 2, and NextView from 2 passes 3 and
        /// lands on 0.
        /// </summary>
        public virtual View SetView(int v, bool carouselAttach = true)
        {
            if (v < 0)
            {
                v = Scenes[currentScene].viewList.Count - 1;
            }
            if (v >= Scenes[currentScene].viewList.Count)
            {
                v = 0;
            }
            // Stored before GetCurrentView reads it, so the view being shown is the one just
            // chosen.
            Scenes[currentScene].currentView = v;
            //carica la vista corrente
            View curview = GetCurrentView();
            // carouselAttach is handed to View.Show unchanged.
            curview.Show(carouselAttach);
            return curview;
        }

        //passa alla vista seguente
        public View SwitchView()
        {
            // Same as NextView, so the views cycle forward and wrap at the end.
            return NextView();
        }

        //passa alla vista seguente
        public View NextView()
        {
            return SetView(Scenes[currentScene].currentView + 1);
        }

        //passa alla vista precedente
        public View PreviousView()
        {
            return SetView(Scenes[currentScene].currentView - 1);
        }

        //torna alla scena iniziale
        public bool ResetScenes()
        {
            //messaggio di errore per assenza di scene
            if (Scenes.Count == 0)
            {
                // An empty Scenes list stops here and returns false.
                Engine.Message("Scene non presenti!");
                return false;
            }
            // Closes whatever ActionManager has open before the scenes are hidden.
            ActionManager.Instance.CloseAll(false, false, false);
            // Every scene is stopped and hidden, not only the current one, and currentScene is
            // left unchanged. After this no scene is active until SetScene turns one on.
            foreach (Scene s in Scenes)
            {
                //disattiva i carousel
                foreach (Carousel carousel in s.carouselList)
                {
                    carousel.WheelCarousel.Go.SetActive(false);
                }
                //resetta le timeline
                foreach (Spline spline in s.Splines)
                {
                    spline.playing = false;
                    // Stopping playback and then moving to position 0 leaves each spline at its
                    // start.
                    spline.Position(0f);
                }
                if (s.Go != null)
                {
                    s.Go.SetActive(false);
                }
                s.Reset();
            }
            return true;
        }
        #endregion
        #region SCENE
        //imposta la scena da nome
        public Scene SetScene(string s)
        {
            // An unknown id returns null without switching.
            int r = Scenes.FindIndex((Scene x) => x.id == s);
            if (r < 0)
            {
                return null;
            }
            return SetScene(r);
        }

        //imposta la scena
        public virtual Scene SetScene(int s)
        {
            // Nothing is switched before the engine has started, nor when there is no scene; callers get null.
            if (!Engine.HasStarted || Scenes.Count == 0)
            {
                return null;
            }
            // Wraps like SetView: any negative index goes to the last scene and any index past the
            // end goes to 0.
            if (s < 0)
            {
                s = Scenes.Count - 1;
            }
            if (s >= Scenes.Count)
            {
                s = 0;
            }
            // Asking for the scene already shown skips the reset, init and OnChangeScene.
            if (currentScene == s)
            {
                return Scenes[currentScene];
            }
            //stoppa la scena attuale
            ResetScenes();
            //switch alla scena successiva
            currentScene = s;
            // Carousels are set and the scene initialised before its view is shown. The scene root
            // is activated after that, and only then are the grammar and listeners updated.
            Scenes[currentScene].SetAllCarousel();
            Scenes[currentScene].Init();
            //carica la vista dentro la scena
            this.GetCurrentView().Show(true);
            GameObject cameraSetToSwitch = Scenes[currentScene].Go;
            if (cameraSetToSwitch != null)
            {
                cameraSetToSwitch.SetActive(true);
            }
            // Runs after currentScene has moved, so the grammar set up here belongs to the new
            // scene.
            IVE_Main.InitGrammar();
            //propaga
            OnChangeScene(Scenes[currentScene]);
            return Scenes[currentScene];
        }

        //imposta la scena successiva
        public void SwitchScene()
        {
            // Same as NextScene, which has the same check for zero or one scene.
            if (Scenes.Count <= 1)
            {
                return;
            }
            NextScene();
        }

        //imposta la scena successiva
        public void NextScene()
        {
            if (Scenes.Count <= 1)
            {
                return;
            }
            // From the last scene, SetScene wraps the index to 0.
            SetScene(currentScene + 1);
        }

        //imposta la scena precedente
        public void PreviousScene()
        {
            if (Scenes.Count <= 1)
            {
                return;
            }
            // From scene 0, the -1 wraps to the last scene.
            SetScene(currentScene - 1);
        }
        #endregion
        #region SAVE
        //salva il file di default
        public void SaveDefault(string managerFile)
        {
            // Writes a fixed starter file with one scene named "scena 1" and one view named "vista
            // 1", no matter what is loaded. Neither xmlFile nor rootElement changes. The view has
            // no camera child, and Load adds an empty one when it reads the file.
            XElement scenes = new XElement("Scenes");
            //scene
            XElement scene = new XElement("scene", new XAttribute("id", "scena 1"));
            XElement environment = new XElement("environment",
                new XAttribute("clearFlag", "Skybox"),
                new XAttribute("color", "RGBA(0.192, 0.302, 0.475, 0)")
            );
            XElement light = new XElement("light",
                new XAttribute("active", "True"),
                new XAttribute("rotation", "(50, -30, 0)"),
                new XAttribute("intensity", "1"),
                new XAttribute("color", "RGBA(1.000, 0.957, 0.839, 1"),
                new XAttribute("shadowType", "Soft"),
                new XAttribute("shadowStrength", "0.8")
            );
            XElement render = new XElement("render",
                new XAttribute("skybox", "Default"),
                new XAttribute("realTimeShadowColor", "RGBA(0.42, 0.478, 0.627, 1)"),
                new XAttribute("envLightSource", "Skybox"),
                new XAttribute("envLightColor", "RGBA(0.212, 0.227, 0.259, 1)"),
                new XAttribute("fog", "False"),
                new XAttribute("fogMode", "ExponentialSquared"),
                new XAttribute("fogColor", "RGBA(0.5, 0.5, 0.5, 1)"),
                new XAttribute("fogDensity", "0.01"),
                new XAttribute("fogEnd", "300"),
                new XAttribute("reflectionSource", "Custom"),
                new XAttribute("reflectionCubemap", "")
            );
            environment.Add(light, render);
            scene.Add(environment);
            // An empty object3d section, which GetSceneItemElement needs later.
            scene.Add(new XElement("object3d"));
            //view
            XElement view = new XElement("view", new XAttribute("id", "vista 1"));
            // The view goes straight into a Views wrapper, so Load finds it without moving
            // anything.
            scene.Add(new XElement("Views", view));
            scenes.Add(scene);
            //file
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes")
            );
            doc.Add(scenes);
            doc.Save(managerFile);
        }

        //salva con altro nome
        public void SaveAs(string file)
        {
            //file
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes")
            );
            // LINQ to XML adds a copy when the element already has a parent, so rootElement stays
            // in the tree it belongs to.
            doc.Add(rootElement);
            doc.Save(file);
        }

        //salva
        public void Save()
        {
            // Overwrites the file this manager was loaded from.
            SaveAs(xmlFile);
        }

        //salva la vista corrente
        public void SaveCurrentView()
        {
            // Starts a two-step dialog. A yes here leads to Callback_1's question; any other
            // answer ends it.
            Engine.window.AttivaMessaggio(WindowType.Richiesta, Callback_1, "Vuoi salvare la vista corrente ?");
        }
        private void Callback_1(WindowButton button, int key, string value)
        {
            // Only a yes moves on to the second question, where SI means overwrite and NO means
            // save under a new name.
            if (button == WindowButton.Si)
            {
                //sovrascrive
                Engine.window.AttivaMessaggio(WindowType.Richiesta, Callback_2,
                     "Vuoi sovrascrivere " + GetCurrentView().id + " (SI) o salvarla con altro nome (NO) ?");
            }
        }
        private void Callback_2(WindowButton button, int key, string value)
        {
            // Every button other than No counts as overwrite.
            bool overwrite = (button == WindowButton.No) ? false : true;
            View v = SaveView(overwrite);
            Engine.Message("Salvata la vista " + v.id);
        }

        /// <summary>
        /// Stores the live camera and the view's carousel ids into the view's XML element, then
        /// saves the whole file through Save.
        /// </summary>
        public View SaveView(bool overwrite)
        {
            //scena
            View view = GetCurrentView();
            //xml
            XElement vi = GetCurrentViewElement();
            // When not overwriting, a new view with a default name is created and its element is
            // added to the scene's Views, then filled in below like an overwritten one.
            if (!overwrite)
            {
                Scene s = GetCurrentScene();
                // The new view gets the scene's default view name, is appended to the scene, and
                // does not become the current view.
                view = new View(s.ViewDefaultName(), s.Views.transform);
                s.viewList.Add(view);
                //xml
                vi = new XElement("view", new XAttribute("id", view.id));
                GetCurrentSceneElement().Element("Views").Add(vi);
            }

            // SetCurrent copies the live camera into view.camera before its element is rebuilt.
            view.camera.SetCurrent();
            // The old camera child is removed first, so exactly one camera child remains.
            XElement c = vi.Element("camera");
            if (c != null)
            {
                c.Remove();
            }
            // Writes the freshly recorded pose back into the XML element.
            vi.Add(view.camera.GetElement());

            //rimuove tutti i carousel della position
            IEnumerable<XElement> carousels = vi.Elements("carousel");
            // All carousel children are removed and rebuilt from view.carousels, so the XML
            // follows the list's order and contents exactly.
            if (carousels != null)
            {
                carousels.Remove();
            }
            //riaggiunge
            foreach (string carousel in view.carousels)
            {
                XElement carouselElementn = new XElement("carousel");
                carouselElementn.Add(new XAttribute("id", carousel));
                vi.Add(carouselElementn);
            }
            // salvo tutto
            Save();
            return view;
        }

        /// <summary>
        /// Looks the item up in the current scene's carousel. When it is not there, nothing is
        /// saved and no message is shown.
        /// </summary>
        public void SaveCarouselItem(string carouselId, Item item)
        {
            //xml
            XElement c = GetCarouselItemElement(GetCurrentSceneElement(), carouselId, item.id);
            if (c == null)
            {
                return;
            }
            // The return value of GetElement(true) is not kept here.
            item.GetElement(true);
            // Writes the whole tree, not just this item.
            Save();
            Engine.Message("Impostazioni item " + item.id + " salvate");
        }

        public void SaveCurrentCarouselConfig()
        {
            // Applies the current carousel config. No file is written here.
            GetCurrentCarouselConfig().Set();
            Engine.Message("Salvato il carousel " + GetCurrentCarousel().id + System.Environment.NewLine +
                "All'interno della view " + GetCurrentView().id);
        }

        //salva il file dei comandi vocali
        public void SaveVoiceCommandFile(bool reload = false)
        {
            // Does nothing when Voice is off, and then reload has no effect either.
            if (!IVE_Main.Components.Enabled("Voice"))
            {
                return;
            }
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes")
            );
            // Always writes the grammar of the current scene, to the path built from its id.
            doc.Add(Scenes[currentScene].voiceRootElement);
            // A failed save is reported with the file path, and the grammar is not reloaded.
            try
            {
                doc.Save(GetCurrentVoiceCommandFile());
                if (reload)
                {
                    IVE_Main.InitGrammar();
                }
            }
            catch (Exception e)
            {
                Engine.Message(e.Message + System.Environment.NewLine + GetCurrentVoiceCommandFile());
            }
        }

        //annulla il contenuto dell'xml per prepararlo al salvataggio
        private void VoiceCommandRuleClear(string id)
        {
            // Needs currentScene to point at a scene whose voiceRootElement is loaded.
            XElement root = Scenes[currentScene].voiceRootElement;
            // Grammar elements are in the root's namespace, so every name lookup below is
            // qualified with it.
            XNamespace ns = root.Name.Namespace;
            // Every rule element needs an id attribute, because .Value is read without a check.
            XElement rule = root.Elements(ns + "rule").Where(x =>
                x.Attribute("id").Value == id).FirstOrDefault();
            if (rule != null)
            {
                XElement oneof = rule.Element(ns + "one-of");
                if (oneof != null)
                {
                    // Only items with a tag child are removed. Untagged items stay, such as the
                    // placeholder that new entries are placed after.
                    oneof.Elements(ns + "item").Where(x =>
                        x.Element(ns + "tag") != null).Remove();
                }
            }
        }

        //pulisce l'xml
        private void VoiceCommandClear()
        {
            //nella regola che fa riferimento al nome delle viste butta tutti i tag
            VoiceCommandRuleClear("NomeVista");
            //tutti i tag di quella della scena
            VoiceCommandRuleClear("OggettoScena");
            //tutti i tag degli oggetti dei carousel
            VoiceCommandRuleClear("OggettoCarousel");
            //tutti i tag degli animator
            VoiceCommandRuleClear("OggettoAnimazione");
            //salva il file vuoto
            SaveVoiceCommandFile();
        }

        //restitusce il tag per la parola della tag
        private string GetVoiceCommandTag(string id)
        {
            // For example, id "Door" gives out="Door"; and lookups compare this text exactly.
            return "out=\"" + id + "\";";
        }

        //restitutisce il one-of in base all'item
        private XElement GetVoiceCommandOneOf(Item item)
        {
            string id = "";
            // Any other parentType leaves the rule id empty. No rule matches it, so null comes
            // back and the item gets no entry.
            if (item.parentType == ParentType.OBJECT3D)
            {
                id = "OggettoScena";
            }
            else if (item.parentType == ParentType.CAROUSEL)
            {
                id = "OggettoCarousel";
            }
            return GetVoiceCommandOneOf(id);
        }

        //restitutisce il one-of in base al rule
        private XElement GetVoiceCommandOneOf(string ruleId)
        {
            // Returns null when the rule is missing. A rule without a one-of child also gives
            // null.
            XNamespace ns = Scenes[currentScene].voiceRootElement.Name.Namespace;
            //prende la tag in base all'indice
            XElement rule = Scenes[currentScene].voiceRootElement.Elements(ns + "rule").Where(x =>
                x.Attribute("id").Value == ruleId).FirstOrDefault();
            if (rule == null)
            {
                return null;
            }
            return rule.Element(ns + "one-of");
        }

        //aggiunge un item alle grammatiche vocali
        private void AddVoiceCommand(XElement oneof, string itemId, string tagId)
        {
            XNamespace ns = Scenes[currentScene].voiceRootElement.Name.Namespace;
            // An existing entry is recognised by its tag matching the tag built from itemId, so a
            // second entry with the same item id is not added.
            XElement find = oneof.Elements(ns + "item").Where(x =>
                    x.Element(ns + "tag") != null && x.Element(ns + "tag").Value == GetVoiceCommandTag(itemId)).FirstOrDefault();
            if (find != null)
            {
                return;
            }
            // The item text is what is spoken, and the tag carries tagId. The overloads in this
            // class pass the same string for both.
            XElement newitem = new XElement(ns + "item", itemId);
            newitem.Add(new XElement(ns + "tag", GetVoiceCommandTag(tagId)));
            //è veramente brutto sta roba cosi ma ogni one-of contiene un saporaccio vuoto in cui aggiungere gli item dentro
            XElement ultimo = oneof.Elements(ns + "item").LastOrDefault();
            // New items go after the last existing item, or are appended when the one-of has no
            // item.
            if (ultimo == null)
            {
                oneof.Add(newitem);
            }
            else
            {
                ultimo.AddAfterSelf(newitem);
            }
        }

        //overload
        private void AddVoiceCommand(XElement oneof, string itemId)
        {
            AddVoiceCommand(oneof, itemId, itemId);
        }

        /// <summary>
        /// The Voice check is only in this public entry and in RenameVoiceCommand. Init calls the
        /// other overloads inside its own Voice check.
        /// </summary>
        public void AddVoiceCommand(string ruleId, string itemId)
        {
            if (!IVE_Main.Components.Enabled("Voice"))
            {
                return;
            }
            AddVoiceCommand(ruleId, itemId, itemId);
        }
        //aggiunge un item alle grammatiche vocali
        protected void AddVoiceCommand(string ruleId, string itemId, string tagId)
        {
            XElement oneof = GetVoiceCommandOneOf(ruleId);
            if (oneof == null)
            {
                return;
            }
            AddVoiceCommand(oneof, itemId, tagId);
        }

        protected void AddVoiceCommand(Item item)
        {
            // A null item is ignored.
            if (item == null)
            {
                return;
            }
            //il veicolo iniziale di ogni scena ha un id = Scena
            if (item.type == ItemType.DATABASE && item.GetDirectoryName() == "Scene")
            {
                // DATABASE items whose directory name is "Scene" are left out of the grammar.
                return;
            }
            XElement oneof = GetVoiceCommandOneOf(item);
            if (oneof == null)
            {
                return;
            }
            // The item id is used both as the spoken word and inside the tag.
            AddVoiceCommand(oneof, item.id);
        }

        //effettua il renaming rimuove e riaggiunge l'elemento
        public bool RenameVoiceCommand(string ruleId, string oldItemId, string newItemid)
        {
            // Works on the current scene's grammar. It returns false when Voice is off, the rule
            // is missing or no entry has the old tag. The change is not saved; it stays in memory
            // until SaveVoiceCommandFile runs.
            if (!IVE_Main.Components.Enabled("Voice"))
            {
                return false;
            }
            XElement oneof = GetVoiceCommandOneOf(ruleId);
            if (oneof == null)
            {
                return false;
            }
            XNamespace ns = Scenes[currentScene].voiceRootElement.Name.Namespace;
            //prende la tag in base all'indice
            XElement tag = oneof.Elements(ns + "item").Where(x =>
                    x.Element(ns + "tag") != null && x.Element(ns + "tag").Value == GetVoiceCommandTag(oldItemId)).FirstOrDefault();
            if (tag == null)
            {
                return false;
            }
            XElement newitem = new XElement(ns + "item", newItemid);
            newitem.Add(new XElement(ns + "tag", GetVoiceCommandTag(newItemid)));
            // The whole item is replaced, so both the spoken text and the tag become the new id.
            tag.ReplaceWith(newitem);
            return true;
        }
        #endregion

        #region LOAD
        //torna alla scena iniziale
        public virtual void Unload()
        {
            foreach (Scene s in Scenes)
            {
                // DestroyImmediate removes the objects at once, unlike Destroy, so Load can
                // rebuild the scenes in the same frame.
                UnityEngine.Object.DestroyImmediate(s.Go);
                s.Clear();
            }
            // currentScene is not reset here; Load sets it to 0 afterwards.
            Scenes.Clear();
        }

        //effettua il caricamento degli scenari dal file
        public bool LoadXml(string file)
        {
            // Stored before loading, so xmlFile holds the path even when the file cannot be read.
            xmlFile = Path.GetFullPath(file);
            rootElement = Engine.xml.LoadXML(xmlFile, false);
            if (rootElement != null)
            {
                return true;
            }
            return false;
        }

        //effettua il caricamento degli assets
        public virtual void Load(string file)
        {
            // Does nothing before the engine starts, and the existing scenes are then kept.
            // Otherwise it unloads, rebuilds Scenes from the file, adds an "empty" scene when none
            // was read, and sets currentScene to 0 without showing anything. Init has to follow.
            if (!Engine.HasStarted)
            {
                return;
            }
            Unload();
            //esegue l'importazione dal file
            if (!LoadXml(file))
            {
                Engine.Message(Engine.xml.error);
                // After a failed load the loop below finds no scene, so AddScene creates "empty"
                // both in the list and in this new root.
                rootElement = new XElement("Scenes");
            }
            //cerca tutte le scene
            foreach (XElement cs in rootElement.Elements("scene"))
            {
                XAttribute id = cs.Attribute("id");
                // Scene elements without an id are skipped but stay in the XML.
                if (id == null)
                {
                    continue;
                }
                Scene s = new Scene(id.Value);
                //imposta l'ambiente
                s.environment.SetFromElement(cs.Element("environment"));
                //cerca tutti gli oggetti3d
                XElement object3d = cs.Element("object3d");
                if (object3d != null)
                {
                    foreach (XElement c in object3d.Elements("item"))
                    {
                        Item item = new Item();
                        // Items under object3d are marked OBJECT3D, and AddVoiceCommand uses that
                        // mark to choose their rule.
                        item.parentType = ParentType.OBJECT3D;
                        LoadItem(c, ref item);
                        s.object3dList.Add(item);
                    }
                }
                //cerca tutti i carousel
                IEnumerable<XElement> carousels = GetElements(cs, "Carousels", "carousel");
                foreach (XElement c in carousels)
                {
                    Carousel carousel = new Carousel();
                    LoadCarousel(c, ref carousel);
                    // Each carousel is set up under the scene's Carousels transform as soon as it
                    // is read.
                    carousel.Init(s.Carousels.transform);
                    s.carouselList.Add(carousel);
                }
                //cerca tutte le views
                IEnumerable<XElement> views = GetElements(cs, "Views", "view");
                foreach (XElement c in views)
                {
                    XAttribute viewId = c.Attribute("id");
                    //controllo per le camere che non esistono
                    if (c.Element("camera") == null)
                    {
                        // Every view element gets at least an empty camera child in the tree, even
                        // one skipped below, so SaveView has one to replace.
                        XElement camera = new XElement("camera");
                        c.Add(camera);
                    }
                    // Views without an id, or with an id already used in this scene, are not
                    // turned into View objects.
                    if (viewId == null || s.viewList.FindIndex((View x) => x.id == viewId.Value) >= 0)
                    {
                        continue;
                    }
                    View view = new View(viewId.Value, s.Views.transform);
                    //imposta la camera
                    LoadView(c, ref view);
                    s.viewList.Add(view);
                }
                //controllo per le scene che non hanno la vista
                if (views.Count() == 0)
                {
                    // When there are no view elements, empty_1 is added to both the XML and the
                    // list, so the scene has a view. Views exists because GetElements created it.
                    XElement viewEmpty = new XElement("view", new XAttribute("id", "empty_1"));
                    cs.Element("Views").Add(viewEmpty);
                    s.viewList.Add(new View("empty_1", s.Views.transform));
                }
                //cerca tutte le timeline
                views = GetElements(cs, "Timelines", "timeline");
                // The views variable is reused for each of the remaining sections.
                foreach (XElement type in views)
                {
                    Timeline timeline = new Timeline();
                    LoadTimeline(type, ref timeline);
                    s.Timelines.Add(timeline);
                }
                //cerca tutte le eventchain (deprecate)
                views = GetElements(cs, "EventsChains", "eventschain");
                // Old eventschain sections also become Timeline objects. They are added after the
                // timelines, so s.Timelines keeps that order.
                foreach (XElement type in views)
                {
                    Timeline eventschain = new Timeline();
                    LoadTimelineOld(type, ref eventschain);
                    s.Timelines.Add(eventschain);
                }
                //cerca tutte gli spline
                views = GetElements(cs, "Splines", "spline");
                // Spline elements need a path child, which LoadSpline reads without a check.
                foreach (XElement c in views)
                {
                    Spline spline = new Spline();
                    LoadSpline(c, ref spline);
                    s.Splines.Add(spline);
                }

                //aggiunge la scena
                Scenes.Add(s);
            }
            //se ha una scena vuota
            if (Scenes.Count == 0)
            {
                // AddScene also writes the scene element into rootElement.
                AddScene("empty");
            }
            //torna alla scena iniziale
            currentScene = 0;
        }

        //restituisce un elenco di elementi
        private IEnumerable<XElement> GetElements(XElement scene, string section, string name)
        {
            // Example: a scene with two loose carousel children and no Carousels wrapper. A
            // wrapper is created, the two are added to it as copies because they still have a
            // parent, and the originals are removed. The wrapper's live children are returned. A
            // wrapper is added even when there are no matching children.
            IEnumerable<XElement> carousels;
            //carousel
            XElement carouselsRoot = scene.Element(section);
            //se ha un nuovo stile
            if (carouselsRoot != null)
            {
                // The returned sequence is lazy and is evaluated again each time it is enumerated.
                carousels = carouselsRoot.Elements(name);
            }
            else
            {
                //lo crea
                carousels = scene.Elements(name);
                carouselsRoot = new XElement(section);
                //lo aggiunge
                carouselsRoot.Add(carousels);
                // The wrapper goes at the end of the scene element.
                scene.Add(carouselsRoot);
                //rimuove da dove erano
                carousels.Remove();
                //ripacchetta i carousel
                carousels = carouselsRoot.Elements(name);
            }
            return carousels;
        }

        //carica lo spline
        private void LoadSpline(XElement elemento, ref Spline instance)
        {
            // Attributes that are absent leave the Spline's defaults. A failed float or enum
            // TryParse stores 0 or the enum's default value.
            LoadId(elemento, ref instance.id);
            XAttribute att = elemento.Attribute("item"); if (att != null) instance.item = att.Value;
            //se ricade nella scena asseconda di avere un nome combacianete
            att = elemento.Attribute("time"); if (att != null) float.TryParse(att.Value, out instance.time);
            att = elemento.Attribute("speed"); if (att != null) Enum.TryParse(att.Value, true, out instance.speed);
            att = elemento.Attribute("laps"); if (att != null) instance.laps = SettingManager.ConvertToInt(att.Value);
            att = elemento.Attribute("loop"); if (att != null) instance.closed = SettingManager.ConvertToBool(att.Value);
            att = elemento.Attribute("mode"); if (att != null) Enum.TryParse(att.Value, true, out instance.splineMode);
            //imposta il lookat
            XElement e = elemento.Element("lookAt");
            if (e != null)
            {
                att = e.Attribute("mode"); if (att != null) Enum.TryParse(att.Value, true, out instance.lookAtMode);
                att = e.Attribute("spline"); if (att != null) instance.lookAtSpline = att.Value;
                att = e.Attribute("object"); if (att != null) instance.lookAtObject = att.Value;
                att = e.Attribute("point"); if (att != null)
                {
                    // The first three entries of the parsed vector become x, y and z.
                    float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                    instance.lookAtPoint = new Vector3(vettore[0], vettore[1], vettore[2]);
                }
                att = e.Attribute("offset"); if (att != null)
                {
                    float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                    instance.lookAtPoint = new Vector3(vettore[0], vettore[1], vettore[2]);
                }
            }
            //carica il percorso
            XElement path = elemento.Element("path");
            //tipo di percorso
            att = path.Attribute("type"); if (att != null) Enum.TryParse(att.Value, true, out instance.pathType);
            // The path child is read without a null check, so every spline element needs one.
            att = path.Attribute("center"); if (att != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                instance.pathCenter = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
            att = path.Attribute("radius"); if (att != null) float.TryParse(att.Value, out instance.pathRadius);
            //cerca tutti i punti
            foreach (XElement c in path.Elements("point"))
            {
                // Each point's position, rotation and scale fill a new Place, in the order they
                // appear in the document.
                Place place = new Place();
                LoadPosRotScale(c, ref place);
                instance.Points.Add(place);
            }
        }

        //carica l'eventschain
        private void LoadTimelineOld(XElement elemento, ref Timeline instance)
        {
            // The old format has no tracks. Events with a missing or unknown type are skipped,
            // time becomes Duration, and waiting becomes Waiting.
            LoadId(elemento, ref instance.id);
            //cerca tutti gli item
            foreach (XElement c in elemento.Elements("event"))
            {
                Event item = new Event();
                XAttribute att = c.Attribute("type"); if (att == null || Enum.TryParse(att.Value, true, out item.Type) == false) continue;
                att = c.Attribute("time"); if (att != null) float.TryParse(att.Value, out item.Duration);
                att = c.Attribute("waiting"); if (att != null) float.TryParse(att.Value, out item.Waiting);
                att = c.Attribute("item"); if (att != null) item.Item = att.Value;
                att = c.Attribute("component"); if (att != null) item.Component = att.Value;
                att = c.Attribute("field"); if (att != null) item.Field = att.Value;
                att = c.Attribute("value"); if (att != null) item.Value = att.Value;
                instance.AddEvent(item);
            }
        }

        //carica la timeline
        private void LoadTimeline(XElement elemento, ref Timeline instance)
        {
            LoadId(elemento, ref instance.id);
            //cerca tutte le track
            foreach (XElement t in elemento.Elements("track"))
            {
                Track track = new Track();
                // Marks tracks read from the newer format, whose events use start_time and
                // end_time instead of time and waiting.
                track.Version = 2;
                XAttribute att = t.Attribute("type"); if (att != null) Enum.TryParse(att.Value, true, out track.Type);
                att = t.Attribute("item"); if (att != null) track.Item = att.Value;
                //cerca tutti gli item
                foreach (XElement c in t.Elements("event"))
                {
                    Event item = new Event();
                    // Events with a missing or unknown type are dropped, so a track can end up
                    // empty.
                    att = c.Attribute("type"); if (att == null || Enum.TryParse(att.Value, true, out item.Type) == false) continue;
                    att = c.Attribute("start_time"); if (att != null) float.TryParse(att.Value, out item.StartTime);
                    att = c.Attribute("end_time"); if (att != null) float.TryParse(att.Value, out item.EndTime);
                    att = c.Attribute("component"); if (att != null) item.Component = att.Value;
                    att = c.Attribute("field"); if (att != null) item.Field = att.Value;
                    att = c.Attribute("value"); if (att != null) item.Value = att.Value;
                    track.Events.Add(item);
                }
                instance.Tracks.Add(track);
            }
        }

        //carica il carousel
        private void LoadCarousel(XElement elemento, ref Carousel instance)
        {
            LoadId(elemento, ref instance.id);
            //config
            foreach (XElement c in elemento.Elements("config"))
            {
                CarouselConfig config = new CarouselConfig();
                // int.Parse throws on malformed index or startingItem values, unlike the TryParse
                // calls used elsewhere.
                XAttribute att = c.Attribute("index"); if (att != null) config.index = int.Parse(att.Value);
                att = c.Attribute("startingItem"); if (att != null) config.startingItem = int.Parse(att.Value);
                att = c.Attribute("steptime"); if (att != null) config.steptime = SettingManager.ConvertToFloat(att.Value);
                XElement e = c.Element("amplitud");
                if (e != null)
                {
                    float[] vettore = (float[])Engine.setting.getValFromString("Vector", e.Value);
                    config.amplitud = new Vector3(vettore[0], vettore[1], vettore[2]);
                }
                // The config's place is read from the same config element, using either child
                // elements or attributes.
                LoadPosRotScale(c, ref config.place);
                //aggiunge la configurazione del carousel
                instance.configList.Add(config);
            }
            //item
            foreach (XElement c in elemento.Elements("item"))
            {
                Item item = new Item();
                // Marked as carousel items, so their voice entries go into OggettoCarousel.
                item.parentType = ParentType.CAROUSEL;
                LoadItem(c, ref item);
                IEnumerable<XElement> step = c.Elements("foreground");
                // Each foreground child becomes one step entry on the item, in document order.
                for (int i = 0; i < step.Count(); i++){
                    XElement s = step.ElementAt(i);
                    Foreground stepf = new Foreground();
                    XAttribute att = s.Attribute("offsetPos"); if (att != null)
                    {
                        float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                        stepf.offsetPos = new Vector3(vettore[0], vettore[1], vettore[2]);
                    }
                    att = s.Attribute("offsetRot"); if (att != null)
                    {
                        float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                        stepf.offsetRot = new Vector3(vettore[0], vettore[1], vettore[2]);
                    }
                    att = s.Attribute("offsetScale"); if (att != null)
                    {
                        float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                        stepf.offsetScale = new Vector3(vettore[0], vettore[1], vettore[2]);
                    }
                    att = s.Attribute("arc"); if (att != null)
                    {
                        float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                        stepf.arc = new Vector3(vettore[0], vettore[1], vettore[2]);
                    }
                    att = s.Attribute("time"); if (att != null)
                    {
                        // A malformed time stores 0 as the animation time.
                        float.TryParse(att.Value, out stepf.animationTime);
                    }
                    item.step.Add(stepf);
                }
                
                instance.itemList.Add(item);
            }
        }

        //carica l'id
        private void LoadId(XElement elemento, ref string id)
        {
            // Leaves id unchanged when the attribute is absent.
            XAttribute att = elemento.Attribute("id"); if (att != null) id = att.Value;
        }

        //carica un item
        private void LoadItem(XElement elemento, ref Item instance)
        {
            LoadId(elemento, ref instance.id);
            // A type that is present but unknown stores the enum's default value.
            XAttribute att = elemento.Attribute("type"); if (att != null) Enum.TryParse(att.Value, true, out instance.type);
            att = elemento.Attribute("path"); if (att != null) instance.path = att.Value;
            att = elemento.Attribute("description"); if (att != null) instance.description = att.Value;
            //movie
            XElement movie = elemento.Element("movie");
            if (movie != null)
            {
                att = movie.Attribute("playOnAwake"); if (att != null) bool.TryParse(att.Value, out instance.movie.playOnAwake);
                att = movie.Attribute("playOnObject"); if (att != null) bool.TryParse(att.Value, out instance.movie.playOnObject);
                // Path, material index and flips are read only when playOnObject parsed as true.
                if (instance.movie.playOnObject)
                {
                    att = movie.Attribute("path"); if (att != null) instance.movie.path = att.Value;
                    att = movie.Attribute("materialIndex"); if (att != null)
                    {
                        int.TryParse(att.Value, out instance.movie.materialIndex);
                        // Negative indices are clamped, so "-2" becomes 0.
                        if (instance.movie.materialIndex < 0)
                        {
                            instance.movie.materialIndex = 0;
                        }
                    }
                    att = movie.Attribute("flipHorizontal"); if (att != null) bool.TryParse(att.Value, out instance.movie.flipHorizontal);
                    att = movie.Attribute("flipVertical"); if (att != null) bool.TryParse(att.Value, out instance.movie.flipVertical);
                }
            }
            LoadPosRotScale(elemento, ref instance.place);
        }

        /// <summary>
        /// Public entry that fills a Place's three vectors.
        /// </summary>
        public void LoadPosRotScale(XElement elemento, ref Place place)
        {
            LoadPosRotScale(elemento, ref place.pos, ref place.rot, ref place.scale);
        }

        //carica posizioni e rotazioni tramite pipe
        private void LoadPosRotScale(XElement elemento, ref Vector3 pos, ref Vector3 rot, ref Vector3 scale)
        {
            // Child elements are read first and attributes second, so when both name the same
            // value the attribute wins. When neither is present, the ref vector keeps what it had.
            XElement e = elemento.Element("position");
            if (e != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", e.Value);
                pos = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
            e = elemento.Element("rotation");
            if (e != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", e.Value);
                rot = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
            e = elemento.Element("scale");
            if (e != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", e.Value);
                scale = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
            XAttribute att = elemento.Attribute("position");
            if (att != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                pos = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
            att = elemento.Attribute("rotation");
            if (att != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                rot = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
            att = elemento.Attribute("scale");
            if (att != null)
            {
                float[] vettore = (float[])Engine.setting.getValFromString("Vector", att.Value);
                scale = new Vector3(vettore[0], vettore[1], vettore[2]);
            }
        }

        //carica la singola vista
        public void LoadView(XElement elemento, ref View instance)
        {
            //carica la camera
            LoadCamera(elemento, ref instance.camera);
            //cerca tutti i carousel
            instance.carousels.Clear();
            // The list is cleared first, so the view holds exactly the carousel ids of this
            // element, and ones without an id are skipped.
            foreach (XElement c in elemento.Elements("carousel"))
            {
                XAttribute att = c.Attribute("id"); if (att != null)
                {
                    instance.carousels.Add(att.Value);
                }
            }
        }

        private void LoadCamera(XElement elemento, ref Camera camera)
        {
            // A view with no camera child keeps its camera as it was.
            XElement cam = elemento.Element("camera");
            if (cam == null)
            {
                return;
            }
            // A throwaway vector, so any camera scale is read and discarded.
            Vector3 r = Vector3.zero;
            LoadPosRotScale(cam, ref camera.pos, ref camera.rot, ref r);
            // fov can come from a child element or an attribute, and the attribute wins.
            // float.Parse throws on malformed text.
            XElement e = cam.Element("fov"); if (e != null) camera.fov = float.Parse(e.Value);
            XAttribute att = cam.Attribute("fov"); if (att != null) camera.fov = float.Parse(att.Value);
        }
        #endregion
        #region XML

        //torna l'elemento che contiene lo scenario corrente
        public XElement GetCurrentSceneElement()
        {
            // Needs a current scene. The element is found by that scene's id, so the runtime id
            // and the XML id must match.
            return GetSceneElement(GetCurrentScene().id);
        }

        //torna un elemento
        public XElement GetSceneElement(string sceneId)
        {
            // Searches every descendant. Each scene element checked before the match needs an id
            // attribute, because .Value is read directly.
            return rootElement.Descendants("scene").Where(x =>
                    x.Attribute("id").Value == sceneId).FirstOrDefault();
        }

        //torna l'elemento che contiene la vista corrente
        public XElement GetCurrentViewElement()
        {
            // Needs both a current scene and a current view.
            return GetViewElement(GetCurrentSceneElement(), GetCurrentView().id);
        }

        //torna un elemento
        public XElement GetViewElement(string viewId)
        {
            // Uses the current scene's id.
            return GetViewElement(GetCurrentScene().id, viewId);
        }

        //torna un elemento
        public XElement GetViewElement(string sceneId, string viewId)
        {
            // Returns null when the scene element is missing.
            return GetViewElement(GetSceneElement(sceneId), viewId);
        }

        //torna un elemento
        public XElement GetViewElement(XElement scene, string viewId)
        {
            if (scene == null)
            {
                return null;
            }
            // The scene element must have a Views child, and every view element checked needs an
            // id.
            return scene.Element("Views").Elements("view").Where(x =>
                    x.Attribute("id").Value == viewId).FirstOrDefault();
        }

        //torna l'elemento che contiene la scena
        public XElement GetSceneCarouselElement(string sceneId, string carouselId)
        {
            // Returns null when the scene is missing.
            return GetSceneCarouselElement(GetSceneElement(sceneId), carouselId);
        }

        //torna un elemento
        public XElement GetSceneCarouselElement(XElement scene, string carouselId)
        {
            if (scene == null)
            {
                return null;
            }
            // Needs a Carousels child, which Load creates through GetElements.
            return scene.Element("Carousels").Elements("carousel").Where(x =>
                    x.Attribute("id").Value == carouselId).FirstOrDefault();
        }

        //torna l'elemento che contiene il carousels corrente
        public XElement GetCurrentSceneCarouselElement()
        {
            // Null when there is no current scene or no current carousel.
            Carousel c = GetCurrentCarousel();
            if (c == null)
            {
                return null;
            }
            return GetSceneCarouselElement(GetCurrentSceneElement(), c.id);
        }

        //torna un elemento
        public XElement GetCurrentCarouselItemElement(string itemId)
        {
            // Null flows through when the carousel element is missing.
            XElement carousel = GetCurrentSceneCarouselElement();
            return GetCarouselItemElement(carousel, itemId);
        }

        //torna un elemento
        public XElement GetCarouselItemElement(string sceneId, string carouselId, string itemId)
        {
            // Null when the scene element is missing.
            return GetCarouselItemElement(GetSceneElement(sceneId), carouselId, itemId);
        }

        //torna un elemento
        public XElement GetCarouselItemElement(XElement scene, string carouselId, string itemId)
        {
            if (scene == null)
            {
                return null;
            }
            // Also needs a Carousels child. A missing carousel gives null.
            XElement carousel = scene.Element("Carousels").Elements("carousel").Where(x =>
                    x.Attribute("id").Value == carouselId).FirstOrDefault();
            return GetCarouselItemElement(carousel, itemId);
        }

        //torna un elemento
        public XElement GetCarouselItemElement(XElement carousel, string itemId)
        {
            if (carousel == null)
            {
                return null;
            }
            // Each item checked needs an id attribute.
            return carousel.Elements("item").Where(x =>
                    x.Attribute("id").Value == itemId).FirstOrDefault();
        }

        //torna l'elemento che contiene gli item corrente
        public XElement GetCurrentSceneItemElement(string itemId)
        {
            // Needs a current scene.
            XElement scene = GetCurrentSceneElement();
            return GetSceneItemElement(scene, itemId);
        }

        //torna un elemento
        public XElement GetSceneItemElement(string sceneId, string itemId)
        {
            // Null when the scene is missing.
            return GetSceneItemElement(GetSceneElement(sceneId), itemId);
        }

        //torna un elemento
        public XElement GetSceneItemElement(XElement scene, string itemId)
        {
            if (scene == null)
            {
                return null;
            }
            // Needs an object3d child. SaveDefault writes one, while AddScene and Load do not add
            // it.
            return scene.Element("object3d").Elements("item").Where(x =>
                    x.Attribute("id").Value == itemId).FirstOrDefault();
        }

        //torna l'elemento che contiene gli eventschain corrente
        public XElement GetCurrentSceneTimelineElement(string id)
        {
            XElement scene = GetCurrentSceneElement();
            return GetSceneTimelineElement(scene, id);
        }

        //torna un elemento
        public XElement GetSceneTimelineElement(XElement scene, string id)
        {
            if (scene == null)
            {
                return null;
            }
            // Timelines are searched before EventsChains, so an id found in both returns the
            // Timelines entry.
            XElement root = scene.Element("Timelines");
            if (root != null)
            {
                IEnumerable<XElement> list = root.Elements("timeline");
                if (list != null && list.Where((XElement x) => x.Attribute("id").Value == id).Count() > 0)
                {
                    return list.Where((XElement x) => x.Attribute("id").Value == id).First();
                }
            }
            root = scene.Element("EventsChains");
            if (root != null)
            {
                IEnumerable<XElement> list = root.Elements("eventschain");
                if (list != null)
                {
                    // Null when no eventschain matches, and also when neither section exists.
                    return list.Where(x => x.Attribute("id").Value == id).FirstOrDefault();
                }
            }
            return null;
        }

        //torna l'elemento che contiene gli eventschain corrente
        public XElement GetCurrentSceneSplineElement(string id)
        {
            // Needs a current scene.
            XElement scene = GetCurrentSceneElement();
            return GetSceneSplineElement(scene, id);
        }

        //torna un elemento
        public XElement GetSceneSplineElement(XElement scene, string id)
        {
            if (scene == null)
            {
                return null;
            }
            // Needs a Splines child, which Load creates through GetElements, and each spline
            // checked needs an id.
            return scene.Element("Splines").Elements("spline").Where(x =>
                    x.Attribute("id").Value == id).FirstOrDefault();
        }
        #endregion
    }
}
