/*
 * Turns speech recognition results into scene commands. Init hands the grammar file to the base
 * class's Load together with Callback. Callback copies each semantic key's values into a fresh
 * Recognizer, and RecognizerCommand then sends it to the place, tool, animation, carousel or book
 * handler, depending on which fields are filled. LastSelectedObject is the state the handlers
 * share: RecognizerObject sets it, and the tool, carousel and identification handlers clear it.
 * RecognizerBook reads it to decide whether page flips go to that object or to the carousel's
 * detached item. Enabled gates every result before any parsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Windows.Speech;

public class IVE_Grammar : VoiceRecognition
{
    /// <summary>
    /// Target kind for RecognizerIdentification, which has branches only for CAROUSEL, SCENE and
    /// VIEW; OBJECT3D and TOOL reach none of them.
    /// </summary>
    public enum IdType
    {
        SCENE,
        VIEW,
        CAROUSEL,
        OBJECT3D,
        TOOL
    }

    [Serializable]
    public class Recognizer : RecognizerData
    {
        public string Inquadra = "";

        public string Vista = "";
        public string Identificativo = "";

        public string OggettoScena = "";

        public string NomeVista = "";

        public string AzioneCarousel = "";
        public string Elemento = "";
        public string OggettoCarousel = "";

        public string AzioneStrumento = "";
        public string Strumento = "";
        public string OggettoStrumento = "";

        public string AzioneAnimazione = "";
        public string Animazione = "";
        public string OggettoAnimazione = "";
    }

    /// <summary>
    /// Last parsed command; Callback replaces it with a new instance for every accepted result.
    /// </summary>
    public Recognizer recognized;

    /// <summary>
    /// Id of the object the camera last moved to through RecognizerObject. While it is non-empty,
    /// "PAGINA" commands flip that object's book instead of the carousel's detached item.
    /// </summary>
    public string LastSelectedObject = "";

    /// <summary>
    /// When false, Callback discards every result before parsing it.
    /// </summary>
    public bool Enabled = true;

    /// <summary>
    /// Only an existing file gets Callback registered. An empty path means the scene file had no
    /// VoiceCommand tag, so the message shows the scene manager file's path instead of the grammar
    /// path.
    /// </summary>
    public void Init(string grammar)
    {
        if (System.IO.File.Exists(grammar))
        {
            Load(grammar, Callback);
        }
        else 
        {
            if (grammar.Length > 0)
            {
                Engine.Message("Could not find VoiceCommand file " + Environment.NewLine + System.IO.Path.GetFullPath(grammar));
            }
            else
            {
                Engine.Message("VoiceCommand tag not found in file " + Environment.NewLine + System.IO.Path.GetFullPath(IVE_Main.IveSceneManager));
            }
        }
    }

    void Callback(RecognizerData data)
    {
        if (!Enabled)
        {
            return;
        }

        // Results without semantic meanings are dropped, so plain utterances trigger nothing.
        if (!data.hasSemantics)
        {
            return;
        }

        // A new Recognizer is needed for each result, because the fields are appended with += and
        // would otherwise carry text over from the previous command.
        recognized = new Recognizer() { hasSemantics = data.hasSemantics, utterance = data.utterance, confidence = data.confidence };

        foreach (SemanticMeaning sm in data.semantics)
        {
            // Keys are matched in upper case and unknown keys are ignored. Several values, or a
            // repeated key, are joined with no separator; for example, values "scena" and "1"
            // under VISTA give "SCENA1", which then matches no case in RecognizerPlace.
            switch (sm.key.ToUpper())
            {
                case "INQUADRA":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.Inquadra += sm.values[i].ToUpper();
                    }
                    break;
                case "VISTA":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.Vista += sm.values[i].ToUpper();
                    }
                    break;
                case "IDENTIFICATIVO":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.Identificativo += sm.values[i].ToUpper();
                    }
                    break;
                // Unlike most fields, OggettoScena, NomeVista and OggettoCarousel keep their
                // original case, because they are passed unchanged to lookups by id or name;
                // RecognizerObject compares OggettoScena with item ids using an exact ==.
                case "OGGETTOSCENA":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.OggettoScena += sm.values[i];
                    }
                    break;
                case "NOMEVISTA":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.NomeVista += sm.values[i];
                    }
                    break;
                case "AZIONECAROUSEL":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.AzioneCarousel += sm.values[i].ToUpper();
                    }
                    break;
                case "ELEMENTO":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.Elemento += sm.values[i].ToUpper();
                    }
                    break;
                case "OGGETTOCAROUSEL":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.OggettoCarousel += sm.values[i];
                    }
                    break;
                case "AZIONESTRUMENTO":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.AzioneStrumento += sm.values[i].ToUpper();
                    }
                    break;
                case "STRUMENTO":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.Strumento += sm.values[i].ToUpper();
                    }
                    break;
                case "OGGETTOSTRUMENTO":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.OggettoStrumento += sm.values[i].ToUpper();
                    }
                    break;
                case "AZIONEANIMAZIONE":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.AzioneAnimazione += sm.values[i].ToUpper();
                    }
                    break;
                case "ANIMAZIONE":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.Animazione += sm.values[i].ToUpper();
                    }
                    break;
                // Uppercased because Animation compares it against timeline and spline ids that
                // are also uppercased, which makes that match case-insensitive.
                case "OGGETTOANIMAZIONE":
                    for (int i = 0; i < sm.values.Length; i++)
                    {
                        recognized.OggettoAnimazione += sm.values[i].ToUpper();
                    }
                    break;
                default:
                    break;
            }
        }
        RecognizerCommand(recognized);

    }

    /// <summary>
    /// Fields are checked in a fixed priority: Inquadra, then Strumento, Animazione and Elemento.
    /// Only the first non-empty one is handled, so a command with both Inquadra and Strumento
    /// filled runs RecognizerPlace alone.
    /// </summary>
    void RecognizerCommand(Recognizer r)
    {
        if (r.Inquadra.Length > 0)
        {
            RecognizerPlace(r);
        }
        else if (r.Strumento.Length > 0)
        {
            RecognizerTool(r);
        }
        else if (r.Animazione.Length > 0)
        {
            RecognizerAnimation(r);
        }
        else if (r.Elemento.Length > 0)
        {
            RecognizerCarousel(r);
        }
        else
        {
            // With none of those four fields set, "PAGINA" flips a book page. Any other action is
            // tried as an animation first, and RecognizerCarousel runs only when
            // RecognizerAnimation returns false.
            switch (r.AzioneCarousel)
            {
                case "PAGINA":
                    RecognizerBook(r);
                    break;
                default:
                    if (RecognizerAnimation(r) == false)
                    {
                        RecognizerCarousel(r);
                    }
                    break;
            }

        }
    }

    void RecognizerPlace(Recognizer r)
    {

        // "SCENA" and "VISTA" select by Identificativo. Every other value, including an empty
        // Vista, centres the camera on the object named in OggettoScena.
        switch (r.Vista)
        {
            case "SCENA":
                RecognizerIdentification(r.Identificativo, IdType.SCENE);
                break;
            case "VISTA":
                // The view is first set by spoken name. If Identificativo is empty,
                // RecognizerIdentification has no VIEW branch for it, so the name-based view stays
                // selected.
                IVE_Main.manager.SetView(r.NomeVista);
                RecognizerIdentification(r.Identificativo, IdType.VIEW);
                break;
            case "OGGETTOSCENA":
            default:
                RecognizerObject(r.OggettoScena);
                break;
        }
    }

    void RecognizerObject(string id)
    {
        // Linear search of the current scene's 3D objects; the first item whose id equals the
        // argument wins. With no match, neither the camera nor LastSelectedObject changes.
        List<IVE_Settings.Item> commands = IVE_Main.manager.GetCurrentScene().object3dList;

        for (int i = 0; i < commands.Count; i++)
        {
            if (commands[i].id == id)
            {
                LastSelectedObject = id;
                // Places the camera 3 units behind the object along the camera's current forward
                // axis, then turns it toward the object. Example: object at (0,0,0) and forward
                // (0,0,1) put the camera at (0,0,-3).
                Camera.main.transform.position = commands[i].go.transform.position - (3f * Camera.main.transform.forward);
                Camera.main.transform.LookAt(commands[i].go.transform);
                SimulateDoubleClick(commands[i]);
                break;
            }
        }
    }
    /// <summary>
    /// Protected virtual so a derived class can supply tool handling. Here it only clears
    /// LastSelectedObject, so later page commands go to the carousel path.
    /// </summary>
    protected virtual void RecognizerTool(Recognizer r)
    {
        LastSelectedObject = "";
    }

    void RecognizerCarousel(Recognizer r)
    {
        LastSelectedObject = "";
        // "ABILITA" starts RecognizerEnable with no delay and a double click at the end.
        // "DISABILITA" clicks the wheel carousel's chosen object.
        switch (r.AzioneCarousel)
        {
            case "SCROLL":
                RecognizerIdentification(r.Identificativo, IdType.CAROUSEL);
                // Both fields go through identification in turn: an index or step in
                // Identificativo moves the carousel first, then OggettoCarousel is handled as an
                // object name by the default branch.
                RecognizerIdentification(r.OggettoCarousel, IdType.CAROUSEL);
                break;
            case "ABILITA":
                StartCoroutine(RecognizerEnable(r.OggettoCarousel, 0, true));
                break;
            case "DISABILITA":
                RecognizerDisable();
                break;
            default:
                // Without a recognised action, the carousel only moves when Elemento is exactly
                // "ELEMENTO".
                if (r.Elemento == "ELEMENTO")
                {
                    RecognizerIdentification(r.Identificativo, IdType.CAROUSEL);
                    RecognizerIdentification(r.OggettoCarousel, IdType.CAROUSEL);
                }
                break;
        }
    }

    bool RecognizerAnimation(Recognizer r)
    {
        // Maps the spoken action to a play mode. Any other action returns false, which lets
        // RecognizerCommand fall back to RecognizerCarousel.
        switch (r.AzioneAnimazione)
        {
            case "ABILITA":
                return Animation(r.OggettoAnimazione, AnimationPlayMode.FORWARD);
            case "DISABILITA":
                return Animation(r.OggettoAnimazione, AnimationPlayMode.STOP);
            case "RIPRISTINA":
                return Animation(r.OggettoAnimazione, AnimationPlayMode.RESET);
            default:
                return false;
        }
    }

    bool Animation(string name, AnimationPlayMode mode)
    {
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();

        // Ids are uppercased before comparison, and name is already uppercased by Callback. When a
        // timeline and a spline share the id, the timeline branch takes priority in every mode.
        IVE_Settings.Timeline tl = scene.Timelines.Find(x => x.id.ToUpper() == name);
        IVE_Settings.Spline sp = scene.Splines.Find(x => x.id.ToUpper() == name);

        if (tl == null && sp == null)
        {
            return false;
        }

        if (mode == AnimationPlayMode.FORWARD)
        {
            if (tl != null)
            {
                // Starting is refused while any timeline in the scene is playing, not just the
                // requested one. The false return then lets RecognizerCommand run the carousel
                // fallback.
                foreach (IVE_Settings.Timeline t in scene.Timelines)
                {
                    if (t.playing)
                    {
                        return false;
                    }
                }

                StartCoroutine(IVE_Timeline.Instance.Play(tl));
                return true;
            }
            else if (sp != null)
            {
                foreach (IVE_Settings.Spline s in scene.Splines)
                {
                    if (s.playing)
                    {
                        return false;
                    }
                }

                // The spline resumes from its stored time rather than from zero.
                StartCoroutine(IVE_Timeline.Instance.PlaySpline(sp, sp.time));
                return true;
            }
        }
        else if (mode == AnimationPlayMode.STOP)
        {
            // Returns true only when the target was actually playing; stopping an idle timeline or
            // spline returns false.
            if (tl != null && tl.playing)
            {
                IVE_Timeline.Instance.Stop(tl);
                return true;
            }
            else if (sp != null && sp.playing)
            {
                sp.playing = false;
                return true;
            }
        }
        else if (mode == AnimationPlayMode.RESET)
        {
            // A playing timeline is stopped with the extra true argument, while an idle one is set
            // to position 0. A spline is halted and moved back to position 0.
            if (tl != null)
            {
                if (tl.playing)
                {
                    IVE_Timeline.Instance.Stop(tl, true);
                }
                else
                {
                    IVE_Timeline.Instance.Timeline(tl, 0);
                }
            }
            else if (sp != null)
            {
                sp.playing = false;
                sp.Position(0);
            }
        }

        return false;
    }

    void RecognizerBook(Recognizer r)
    {
        // LastSelectedObject takes priority, and the detached carousel item is used only when no
        // object was selected by voice. A missing item or a missing AutoFlip component means
        // nothing happens.
        if (LastSelectedObject.Length > 0)
        {
            IVE_Settings.Item item = IVE_Main.manager.GetCurrentScene().object3dList.Find(x => x.id == LastSelectedObject);
            AutoFlip autoFlip = item != null ? IVE_Main.BookUtils.GetAutoFlip(item.go) : null;

            if (autoFlip != null)
            {
                // "SUCCESSIVO" flips right and "PRECEDENTE" flips left; any other Identificativo
                // flips nothing.
                if (r.Identificativo == "SUCCESSIVO")
                {
                    autoFlip.FlipRightPage(); ;
                }
                if (r.Identificativo == "PRECEDENTE")
                {
                    autoFlip.FlipLeftPage();
                }
            }
        }
        else if (IVE_Gesture.carousel != null && IVE_Gesture.carousel.detached)
        {
            AutoFlip autoFlip = IVE_Main.BookUtils.GetAutoFlip(IVE_Gesture.carousel.DetachedItem.gameObject);

            if (autoFlip != null)
            {
                if (r.Identificativo == "SUCCESSIVO")
                {
                    autoFlip.FlipRightPage();
                }
                if (r.Identificativo == "PRECEDENTE")
                {
                    autoFlip.FlipLeftPage();
                }
            }
        }
    }

    void RecognizerIdentification(string Identificativo, IdType Tipo)
    {
        // Clearing the selection here makes later "PAGINA" commands target the carousel's detached
        // item.
        LastSelectedObject = "";
        switch (Identificativo)
        {
            // Only the strings "1" to "10" are treated as 1-based indices and converted to
            // 0-based, so "3" selects index 2. "11" or "0" falls to the default branch instead.
            case "1":
            case "2":
            case "3":
            case "4":
            case "5":
            case "6":
            case "7":
            case "8":
            case "9":
            case "10":
                switch (Tipo)
                {
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            IVE_Gesture.carousel.MoveToObject(int.Parse(Identificativo) - 1);
                            StartCoroutine(CarouselCurrentElement());
                        }
                        break;
                    case IdType.SCENE:
                        IVE_Main.manager.SetScene(int.Parse(Identificativo) - 1);
                        EnableMenu<MenuScene>();
                        break;
                    case IdType.VIEW:
                        IVE_Main.manager.SetView(int.Parse(Identificativo) - 1);
                        EnableMenu<MenuView>();
                        break;
                }
                break;
            case "SUCCESSIVO":
                switch (Tipo)
                {
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            // When the carousel has an item detached, "SUCCESSIVO" flips that
                            // item's book page instead of rotating the wheel. Otherwise the wheel
                            // moves left by one, while "PRECEDENTE" below moves it right.
                            if (IVE_Gesture.carousel.detached)
                            {
                                AutoFlip autoFlip = IVE_Main.BookUtils.GetAutoFlip(IVE_Gesture.carousel.DetachedItem.gameObject);

                                if (autoFlip != null)
                                {
                                    autoFlip.FlipRightPage();
                                }
                            }
                            else
                            {
                                IVE_Gesture.carousel.MoveLeft(1);
                                StartCoroutine(CarouselCurrentElement());
                            }
                        }
                        break;
                    case IdType.SCENE:
                        IVE_Main.manager.NextScene();
                        EnableMenu<MenuScene>();
                        break;
                    case IdType.VIEW:
                        IVE_Main.manager.NextView();
                        EnableMenu<MenuView>();
                        break;
                }
                break;
            case "PRECEDENTE":
                switch (Tipo)
                {
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            if (IVE_Gesture.carousel.detached)
                            {
                                AutoFlip autoFlip = IVE_Main.BookUtils.GetAutoFlip(IVE_Gesture.carousel.DetachedItem.gameObject);

                                if (autoFlip != null)
                                {
                                    autoFlip.FlipLeftPage();
                                }
                            }
                            else
                            {
                                IVE_Gesture.carousel.MoveRight(1);
                                StartCoroutine(CarouselCurrentElement());
                            }
                        }
                        break;
                    case IdType.SCENE:
                        IVE_Main.manager.PreviousScene();
                        EnableMenu<MenuScene>();
                        break;
                    case IdType.VIEW:
                        IVE_Main.manager.PreviousView();
                        EnableMenu<MenuView>();
                        break;
                }
                break;
            default:
                // Any other string is used as a carousel object name. For SCENE and VIEW it has no
                // effect.
                switch (Tipo)
                {
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            IVE_Gesture.carousel.MoveToObject(Identificativo);
                            StartCoroutine(CarouselCurrentElement());
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Clicks the wheel carousel's currently chosen object; does nothing when the current scene has
    /// no wheel carousel.
    /// </summary>
    void RecognizerDisable()
    {
        InfiniteWheel.Carousel wheelCarousel = IVE_Main.manager.GetCurrentWheelCarousel();
        if (wheelCarousel == null)
        {
            return;
        }
        GameObject gameObject = wheelCarousel.Scroll.GetChoosenObject();
        IVE_Main.Click(gameObject);
    }

    /// <summary>
    /// Coroutine that brings a carousel object to the front. It finds the target by name, or, when
    /// the name is empty and nothing is detached, uses the chosen object. An animating chosen
    /// object is stopped first, and a still-detached one is clicked back before the wheel moves to
    /// the target, which is then clicked. Each step waits for motion or animation to end, and delay
    /// is inserted before moving and before the final click.
    /// </summary>
    public IEnumerator RecognizerEnable(string Identificativo, float delay = 0, bool doubleClick = false)
    {
        InfiniteWheel.Carousel wheelCarousel = IVE_Main.manager.GetCurrentWheelCarousel();
        if (wheelCarousel == null)
        {
            yield break;
        }
        GameObject recognizedObject = null;
        if (Identificativo.Length > 0)
        {
            recognizedObject = wheelCarousel.Scroll.GetObject(Identificativo);
        }
        else if (!wheelCarousel.Scroll.detached)
        {
            recognizedObject = wheelCarousel.Scroll.GetChoosenObject();
        }

        if (recognizedObject == null)
        {
            yield break;
        }

        GameObject scrollObject = wheelCarousel.Scroll.GetChoosenObject();
        // Precondition: the carousel's chosen object carries an IVE_Animation component.
        IVE_Animation scrollAnimation = scrollObject.GetComponent<IVE_Animation>();
        if (scrollAnimation.playing)
        {
            scrollAnimation.Stop();
            if (scrollAnimation.fbStatus == IVE_Animation.ForeBack.Background)
            {
                // A chosen object stopped while in the background is still returning, so the
                // coroutine waits until the carousel reports nothing detached.
                yield return new WaitWhile(() => wheelCarousel.Scroll.detached);
            }
        }

        if (wheelCarousel.Scroll.detached)
        {
            IVE_Main.Click(scrollObject);
            yield return new WaitWhile(() => scrollAnimation.playing);
            // If the detached object was the requested one, clicking it back was the whole job,
            // and the coroutine ends without moving the wheel.
            if (scrollObject == recognizedObject)
            {
                yield break;
            }
            yield return new WaitForSeconds(delay);
        }

        wheelCarousel.Scroll.MoveToObject(Identificativo);

        yield return new WaitWhile(() => wheelCarousel.Scroll.Moving());

        yield return new WaitForSeconds(delay);

        IVE_Main.Click(recognizedObject);

        IVE_Animation animation = recognizedObject.GetComponent<IVE_Animation>();

        // Waits on the animation of the newly clicked object.
        yield return new WaitWhile(() => animation.playing);

        if (doubleClick)
        {
            // Reads the carousel's detached item after the target's click animation has finished.
            SimulateDoubleClick(wheelCarousel.Scroll.DetachedItem.itemIve);
        }
    }

    IEnumerator CarouselCurrentElement()
    {
        yield break;
    }

    void EnableMenu<T>()
    {

    }

    void SimulateDoubleClick(IVE_Settings.Item item)
    {

    }
}
