/*
 * Turns settings items into scene GameObjects by item type: 3D database content, images, movies on
 * a quad or on an existing scene object, live camera canvases, NDI streams and books. Most loaders
 * first clear the item's error and the shared ErrorMsg, then check the source, instantiate a
 * Resources prefab, link the item into its IVE_Item and InfiniteWheelItem components, set a
 * width-to-height ratio and place it. Failures go through Error, which writes the same message
 * into item.error and ErrorMsg. CheckItemErrors later waits for movies to finish preparing, then
 * removes and reports every item whose error is non-empty, using RemoveObject. GetPath resolves
 * relative item paths against the directory of IVE_Main.IveSceneManager, and LoadAudio and
 * LoadMovie load files outside any settings list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using InfiniteWheel;
using Klak.Ndi;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class IVE_Loader : MonoBehaviour
{
    /// <summary>
    /// Only controls logging to the Unity console; the message is stored in ErrorMsg and item.error
    /// either way.
    /// </summary>
    public bool ShowError = true;
    /// <summary>
    /// Holds the latest error; most Create methods reset it to empty first, so it describes only
    /// the most recent load.
    /// </summary>
    public string? ErrorMsg { get; protected set; } = "";
    public bool HasLoaded;

    public IVE_Loader()
    {
    }

    private void Error(string msg, IVE_Settings.Item item)
    {
        // The stored text is the message plus the item's description on a new line. A non-empty
        // item.error is what CheckItemErrors treats as a failed item.
        item.error = ErrorMsg = msg + Environment.NewLine + item.Description();
        if (ShowError) Debug.LogError(msg);
    }

    /// <summary>
    /// Coroutine meant to run after loading: it waits for movies, then purges failed items from
    /// both the scene and the given list.
    /// </summary>
    public IEnumerator CheckItemErrors(List<IVE_Settings.Item> list)
    {
        List<IVE_Settings.Item> toBeRemoved = new List<IVE_Settings.Item>();
        foreach (IVE_Settings.Item i in list)
        {
            // Failed items are only collected here and removed after the loop, because removing
            // from list while enumerating it would break the foreach.
            if (i.error.Length > 0)
            {
                toBeRemoved.Add(i);
                continue;
            }
            if (i.type == IVE_Settings.ItemType.MOVIE && i.go != null)
            {
                IVE_Movie movie = i.go.GetComponent<IVE_Movie>();
                // Movies are awaited one after another, each until it is either prepared or
                // reports an error.
                yield return new WaitWhile(() => !movie.HasError && !movie.Prepared);
            }
        }
        // Each collected item is destroyed, dropped from the caller's list, and its error text is
        // shown through Engine.Message before it leaves the queue.
        while (toBeRemoved.Count > 0)
        {
            RemoveObject(toBeRemoved[0]);
            list.Remove(toBeRemoved[0]);
            Engine.Message(toBeRemoved[0].error);
            toBeRemoved.RemoveAt(0);
        }
    }

    /// <summary>
    /// Detaches the item from its container in the current scene, optionally writes the change to
    /// the XML and saves, and finally destroys the item's GameObject.
    /// </summary>
    public void RemoveObject(IVE_Settings.Item item, bool saveXml = false)
    {
        switch (item.parentType)
        {
            case IVE_Settings.ParentType.CAROUSEL:
                // Uses the current carousel, not one stored on the item; if there is none, the
                // item is still destroyed below.
                IVE_Settings.Carousel c = IVE_Main.manager.GetCurrentCarousel();
                if (c != null)
                {
                    foreach (IVE_Settings.Item i in c.itemList)
                    {
                        // Keeps controller indices contiguous: removing index 2 from items 0..4
                        // turns 3 and 4 into 2 and 3. The removed item itself is not shifted.
                        if (item.carouselControllerIndex < i.carouselControllerIndex)
                        {
                            i.carouselControllerIndex--;
                        }
                    }

                    c.WheelCarousel.RemoveItem(item.id);
                    c.itemList.Remove(item);
                    c.editedItemIndex = -1;
                    // Only a starting item that pointed at the removed slot moves back one,
                    // clamped at 0: 2 becomes 1, and 0 would become -1 and is reset to 0.
                    if (c.configList[c.currentConfig].startingItem == item.carouselControllerIndex)
                    {
                        c.configList[c.currentConfig].startingItem--;
                        if (c.configList[c.currentConfig].startingItem < 0)
                        {
                            c.configList[c.currentConfig].startingItem = 0;
                        }
                    }

                    if (saveXml)
                    {
                        // Replaces the scene's carousel element with a freshly built one; if that
                        // element is not found, the replacement is skipped but Save still runs.
                        IVE_Main.manager.GetCurrentSceneCarouselElement()?.ReplaceWith(c.GetElement(false));
                        IVE_Main.manager.Save();
                    }
                }

                break;
            case IVE_Settings.ParentType.OBJECT3D:
                IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
                // A 3D object is also dropped from the scene's animation and activable lists so
                // nothing keeps driving the destroyed object.
                scene.object3dList.Remove(item);
                IVE_Main.manager.RemoveAnimation(scene, item);
                IVE_Main.manager.RemoveActivable(scene, item);
                scene.editedItemIndex = -1;
                if (saveXml)
                {
                    IVE_Main.manager.GetCurrentSceneItemElement(item.id)?.Remove();
                    IVE_Main.manager.Save();
                }

                break;
        }

        // Runs for every parent type, including a carousel item when no current carousel exists.
        DestroyImmediate(item.go);
    }

    /// <summary>
    /// Dispatches on item.type; scene is only needed when a movie plays on an existing object. NONE
    /// and URL only record an error.
    /// </summary>
    public void Load(IVE_Settings.Item item, IVE_Settings.Scene? scene = null)
    {
        switch (item.type)
        {
            case IVE_Settings.ItemType.DATABASE:
                CreateObject3d(item);
                break;
            case IVE_Settings.ItemType.IMAGE:
                CreateImageCanvas(item);
                break;
            case IVE_Settings.ItemType.MOVIE:
                if (item.movie.playOnObject)
                    CreateMovieOnObject(item, scene);
                else
                    CreateMovieOnQuad(item);
                break;
            case IVE_Settings.ItemType.VIDEO: // livecamera
                CreateVideoCanvas(item);
                break;
            case IVE_Settings.ItemType.NDI: // network video stream
                CreateNdiOnQuad(item);
                break;
            case IVE_Settings.ItemType.BOOK: // book
                LoadBook(item);
                break;
            case IVE_Settings.ItemType.NONE:
                Error("Item type could not be NONE", item);
                break;
            case IVE_Settings.ItemType.URL:
                Error("Type URL not yet implemented", item);
                break;
        }
    }

    /// <summary>
    /// Reuses item.go when the book already exists, otherwise instantiates one by id. Unlike the
    /// other loaders it does not clear the previous error first.
    /// </summary>
    public IVE_BookPro? LoadBook(IVE_Settings.Item item, bool fromResouces = false)
    {
        if (!IVE_Main.BookUtils)

        {
            Error("Could not find BookUtils while loading file" + Environment.NewLine + Path.GetFullPath(item.path),
                item);
            return null;
        }

        if (item.go == null)
        {
            item.go = IVE_Main.BookUtils.InstantiateBook(item.id);
        }

        if (item.go == null)
        {
            Error("Could not Instantiate book while loading file" + Environment.NewLine + Path.GetFullPath(item.path),
                item);
            return null;
        }

        // The instantiated book is expected to already carry IVE_Item, InfiniteWheelItem and
        // IVE_Animation components.
        item.Place();
        item.go.layer = LayerMask.NameToLayer("IVE_Item");
        item.type = IVE_Settings.ItemType.BOOK;
        item.go.GetComponent<IVE_Item>().Item = item;


        item.go.GetComponent<InfiniteWheelItem>().itemIve = item;
        item.go.GetComponent<IVE_Animation>().foreSizeMod = IVE_Animation.ForeSizeMode.Overall;
        IVE_BookPro? book = IVE_Main.BookUtils.GetBook(item.go);
        if (book == null)
        {
            Error("File " + item.path + " isn't a Book", item);
            // A GameObject that is not a book is destroyed through BookUtils, not through Unity
            // directly.
            IVE_Main.BookUtils.DestroyBook(item.go);
            return null;
        }

        if (!IVE_Main.BookUtils.LoadBook(GetPath(item), book, fromResouces))
        {
            Error("Could not load Book file" + Environment.NewLine + Path.GetFullPath(item.path), item);
            IVE_Main.BookUtils.DestroyBook(item.go);
            return null;
        }

        // The book's own scale becomes the item's ratio, and SetLocalScale applies it to the
        // object.
        item.ratio = book.scale;
        item.SetLocalScale();
        return book;
    }

    /// <summary>
    /// Loads database content by resolved path and id, then attaches the item components. Carousel
    /// items additionally get wheel behaviour.
    /// </summary>
    private void CreateObject3d(IVE_Settings.Item item)
    {
        item.error = ErrorMsg = "";
        Engine.DbContent content = new Engine.DbContent(GetPath(item), item.id);
        GameObject go = content.Load(true);
        if (go == null)
        {
            Error("Could not find Object3d file " + item.path, item);
            return;
        }

        item.type = IVE_Settings.ItemType.DATABASE;
        item.InitGo(go);
        item.Place();
        go.layer = LayerMask.NameToLayer("IVE_Item");
        go.AddComponent<IVE_Item>().Item = item;

        // Only carousel items get the animation, the wheel item and a child collider; references
        // are set both ways so wheel, collider, body and settings item can reach each other.
        if (item.parentType == IVE_Settings.ParentType.CAROUSEL)
        {
            go.AddComponent<IVE_Animation>().foreSizeMod = IVE_Animation.ForeSizeMode.Overall;
            InfiniteWheelItem iwi = go.AddComponent<InfiniteWheelItem>();

            GameObject colliderGO = new GameObject { name = "itemCollider" };
            InfiniteWheelCollider iwc = colliderGO.AddComponent<InfiniteWheelCollider>();

            // Riferimenti tra classi
            iwc.ruletaItem = iwi;
            iwi.itemCollider = iwc;
            iwi.itemBody = go;
            iwi.itemIve = item;

            // Sets parent
            colliderGO.transform.SetParent(go.transform);
        }
    }

    /// <summary>
    /// Shared step for both movie variants: checks the source, instantiates the matching prefab and
    /// finds the renderer that will show the video. Returns false after calling Error on any
    /// failure.
    /// </summary>
    private bool CreateMovie(IVE_Settings.Item item, GameObject? objectToPlay, out string? file,
        out GameObject? prefab, out Renderer? renderer)
    {
        item.error = ErrorMsg = "";

        file = item.path;
        prefab = null;
        renderer = null;
        // http and https URLs skip the file and MIME checks and are passed on unchanged; anything
        // else is resolved through GetPath and must exist and be a video.
        if (!(Uri.TryCreate(file, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp ||
                                                                     uri.Scheme == Uri.UriSchemeHttps)))
        {
            file = Path.GetFullPath(GetPath(item));
            if (!File.Exists(file))
            {
                Error("Could not find Movie file " + item.path, item);
                return false;
            }

            string mimeType = MimeTypeMap.GetMimeFamily(file);
            if (mimeType != "video")
            {
                Error("File " + item.path + " isn't Movie but " + mimeType, item);
                return false;
            }
        }

        // Unity's object truth test picks MovieOnQuad when objectToPlay is null or destroyed.
        string prefabName = objectToPlay ? "MovieOnObject" : "MovieOnQuad";
        prefab = Instantiate(Resources.Load(prefabName, typeof(GameObject))) as GameObject;
        if (prefab == null)
        {
            Error("Could not find " + prefabName + " prefab", item);
            return false;
        }

        // For the quad variant the prefab's own renderer receives the movie.
        if (!objectToPlay)
            objectToPlay = prefab;

        renderer = objectToPlay.GetComponent<Renderer>();
        if (!renderer)
        {
            Error("Could not find Renderer component in GameObject " + objectToPlay.name, item);
            return false;
        }

        // materialIndex must be below the material count: a renderer with 2 materials allows
        // indices 0 and 1 only.
        if (renderer.materials.Length <= item.movie.materialIndex)
        {
            Error("Renderer component in GameObject " + objectToPlay.name + " does not contain material index " +
                  item.movie.materialIndex, item);
            return false;
        }

        item.type = IVE_Settings.ItemType.MOVIE;
        item.movie.materials = renderer.materials;
        item.movie.CreatePlayOnObject(renderer);

        return true;
    }


    /// <summary>
    /// Besides looking up IVE_Movie, it moves parent onto the IVE_Item layer.
    /// </summary>
    private IVE_Movie? GetIve_Movie(IVE_Settings.Item item, GameObject parent)
    {
        parent.layer = LayerMask.NameToLayer("IVE_Item");
        IVE_Movie? movie = parent.GetComponent<IVE_Movie>();
        return movie;
    }

    public void CreateMovieOnQuad(IVE_Settings.Item item)
    {
        // Returns silently on failure; the reason is already in item.error and ErrorMsg.
        if (!CreateMovie(item, null, out string? file, out GameObject? prefab, out _) || prefab == null) return;
        item.InitGo(prefab);
        item.Place();
        item.go.GetComponent<IVE_Item>().Item = item;

        IVE_Movie? movie = GetIve_Movie(item, prefab);
        if (movie != null)
        {
            movie.item = item;
            movie.Init();
            // file is either the original http(s) URL or the resolved full path from CreateMovie.
            movie.SetUrl(file);
        }
    }

    /// <summary>
    /// Plays the movie on an object found in the scene by item.movie.path instead of on a new quad.
    /// playRoot is the object that receives the playback components.
    /// </summary>
    public bool CreateMovieOnObject(IVE_Settings.Item item, IVE_Settings.Scene? scene)
    {
        item.error = ErrorMsg = "";
        if (scene == null)
        {
            Error("Could not find Scene for GameObject " + item.movie.path, item);
            return false;
        }

        GameObject? objectToPlay = scene.Find(item.movie.path, out GameObject? playRoot);
        if (!objectToPlay || !playRoot)
        {
            Error("Could not find Objet " + item.movie.path + " to play on movie " + item.movie, item);
            return false;
        }

        if (!CreateMovie(item, objectToPlay, out string? file, out GameObject? prefab, out Renderer? renderer) ||
            prefab == null || renderer == null) return false;

        item.movie.movieComponents = new List<Component>();

        // Copies each prefab component type onto playRoot only when playRoot lacks that type, and
        // records the added ones in movieComponents. AddComponent creates them with default
        // values, not the prefab's settings.
        foreach (Component c in prefab.GetComponents<Component>())
        {
            Type t = c.GetType();
            if (playRoot.GetComponent(t) == null)
            {
                Component comp = playRoot.AddComponent(t);
                item.movie.movieComponents.Add(comp);
            }
        }

        Destroy(prefab);

        // This VideoPlayer is either one playRoot already had or the copy just added;
        // MaterialOverride makes it draw into the found renderer's material.
        VideoPlayer p = playRoot.GetComponent<VideoPlayer>();
        p.renderMode = VideoRenderMode.MaterialOverride;
        p.targetMaterialRenderer = renderer;

        item.movie.objectToPlayRoot = playRoot;
        // From here item.go is the scene's play root, so RemoveObject would destroy that scene
        // object.
        item.go = playRoot;

        IVE_Movie? iveMovie = GetIve_Movie(item, playRoot);
        if (iveMovie != null)
        {
            iveMovie.MoviePlayer = p; // force to use last videoplayer
            iveMovie.item = item;
            iveMovie.Init();
            iveMovie.SetUrl(file);
        }

        return true;
    }

    /// <summary>
    /// The item path is used as the NDI source name, and the aspect ratio is fixed at 16:9 instead
    /// of being read from the stream.
    /// </summary>
    private void CreateNdiOnQuad(IVE_Settings.Item item)
    {
        item.error = ErrorMsg = "";
        GameObject? ndiObject = Instantiate(Resources.Load("NdiOnQuad", typeof(GameObject))) as GameObject;
        if (ndiObject == null)
        {
            Error("Could not Instantiate NdiOnQuad as GameObject", item);
            return;
        }

        item.type = IVE_Settings.ItemType.NDI;
        ndiObject.layer = LayerMask.NameToLayer("IVE_Item");
        ndiObject.GetComponent<IVE_Item>().Item = item;
        ndiObject.GetComponent<InfiniteWheelItem>().itemIve = item;
        ndiObject.GetComponent<NdiReceiver>().ndiName = item.path;
        item.InitGo(ndiObject);
        // 16/9 is about 1.778, which gives a 356 by 200 overlay texture.
        float ratio = 16.0f / 9.0f;
        item.ratio = new Vector3(ratio, 1.0f, 1.0f);
        CreateOverlayTexture(ndiObject, ratio);
        item.Place();
    }

    private void CreateVideoCanvas(IVE_Settings.Item item)
    {
        item.error = ErrorMsg = "";
        // For live cameras the path holds a capture device index, such as "0"; any non-integer
        // text is an error.
        if (!int.TryParse(item.path, out int videoCaptureDeviceIndex))
        {
            Error("Could not get VideoCanvas device index from " + item.path, item);
            return;
        }

        GameObject? videoCanvas = Instantiate(Resources.Load("VideoCanvas", typeof(GameObject))) as GameObject;
        if (videoCanvas == null)
        {
            Error("Could not Instantiate VideoCanvas as GameObject", item);
            return;
        }

        item.type = IVE_Settings.ItemType.VIDEO;
        videoCanvas.layer = LayerMask.NameToLayer("IVE_Item");
        videoCanvas.GetComponent<IVE_Item>().Item = item;
        videoCanvas.GetComponent<InfiniteWheelItem>().itemIve = item;
        IVE_Video video = videoCanvas.GetComponent<IVE_Video>();
        // When Init fails, video.Result becomes the error text and the canvas is destroyed.
        if (!video.Init(videoCaptureDeviceIndex))
        {
            Error(video.Result, item);
            Destroy(videoCanvas);
            return;
        }

        // If Init succeeds but the device is not yet initialized, the canvas is kept but item.go,
        // ratio and placement stay unset.
        if (video.Initialized)
        {
            item.InitGo(videoCanvas);
            // A 1280 by 720 device gives 1.778; a zero height falls back to 1 to avoid dividing by
            // zero.
            float ratio = video.Device.CurrentHeight == 0
                ? 1.0f
                : (float)video.Device.CurrentWidth / video.Device.CurrentHeight;
            item.ratio = new Vector3(ratio, 1.0f, 1.0f);
            CreateOverlayTexture(videoCanvas, ratio);
            item.Place();
        }
    }

    public void CreateImageCanvas(IVE_Settings.Item item)
    {
        item.error = ErrorMsg = "";
        string filePath = GetPath(item);
        if (!File.Exists(filePath))
        {
            Error("Could not find Image file " + item.path, item);
            return;
        }

        string mimeType = MimeTypeMap.GetMimeFamily(filePath);
        if (mimeType != "image")
        {
            Error("File " + item.path + " isn't Image but " + mimeType, item);
            return;
        }

        // The image must pass the existence check, the MIME family check and decoding before any
        // prefab is created.
        Texture2D image = LoadImage(filePath);
        if (image == null)
        {
            Error("Could not find Image file " + item.path, item);
            return;
        }

        GameObject? imageCanvas = Instantiate(Resources.Load("ImageCanvas", typeof(GameObject))) as GameObject;
        if (imageCanvas == null)
        {
            Error("Could not Instantiate ImageCanvas as GameObject", item);
            return;
        }

        item.type = IVE_Settings.ItemType.IMAGE;
        item.InitGo(imageCanvas);
        imageCanvas.layer = LayerMask.NameToLayer("IVE_Item");
        imageCanvas.GetComponent<IVE_Item>().Item = item;
        imageCanvas.GetComponent<InfiniteWheelItem>().itemIve = item;
        imageCanvas.transform.Find("Canvas").GetComponent<RawImage>().texture = image;
        // An 800 by 600 image gives a ratio of about 1.333; a zero height falls back to 1.
        float ratio = image.height == 0 ? 1.0f : (float)image.width / image.height;
        item.ratio = new Vector3(ratio, 1.0f, 1.0f);
        CreateOverlayTexture(imageCanvas, ratio);
        item.Place();
    }

    /// <summary>
    /// Returns null only when the file is missing. The 2 by 2 size is a placeholder that
    /// Texture2D.LoadImage replaces with the decoded image's size.
    /// </summary>
    public Texture2D? LoadImage(string filePath)
    {
        Texture2D? tex2d = null;
        if (File.Exists(filePath))
        {
            byte[] fileData = File.ReadAllBytes(filePath);
            tex2d = new Texture2D(2, 2);
            tex2d.LoadImage(fileData); // Cargar los datos como una imagen en el objeto Texture2D.
        }

        return tex2d;
    }

    /// <summary>
    /// Coroutine whose last yielded value is the decoded AudioClip, so a caller iterating it can
    /// take that value. Every failure is shown through Engine.ShowError and ends the coroutine.
    /// </summary>
    public IEnumerator LoadAudio(string fileName)
    {
        string file = Path.GetFullPath(fileName);
        if (!File.Exists(file))
        {
            Engine.ShowError("Non trovo il file " + file);
            yield break;
        }

        if (MimeTypeMap.GetMimeFamily(file) != "audio")
        {
            Engine.ShowError("Il file " + file + " non e' un audio ");
            yield break;
        }

        AudioType audioType = AudioType.UNKNOWN;
        // The switch is case sensitive, so ".WAV" or ".Mp3" stays UNKNOWN and is rejected.
        switch (Path.GetExtension(file))
        {
            case ".aif":
                audioType = AudioType.AIFF;
                break;
            case ".wav":
                audioType = AudioType.WAV;
                break;
            case ".mp3":
                audioType = AudioType.MPEG;
                break;
            case ".ogg":
                audioType = AudioType.OGGVORBIS;
                break;
        }

        if (audioType == AudioType.UNKNOWN)
        {
            Engine.ShowError("Possono essere importati solo file con estenzione .aif, .wav, .mp3, o .ogg" +
                             Environment.NewLine + "Il file in esame e': " + file);
            yield break;
        }

        // The full local path is turned into a file URL so UnityWebRequest can read it.
        var AudioFiles =
            UnityWebRequestMultimedia.GetAudioClip("file:///" + file,
                audioType);
        yield return AudioFiles.SendWebRequest();
        if (AudioFiles.result == UnityWebRequest.Result.Success)
        {
            yield return DownloadHandlerAudioClip.GetContent(AudioFiles);
        }
        else
        {
            Engine.ShowError("Errore di caricamento del " + file + Environment.NewLine + AudioFiles.error);
        }
    }

    /// <summary>
    /// Wraps a bare file name in a temporary movie item whose id is the name without extension.
    /// Returns null when no GameObject was created.
    /// </summary>
    public IVE_Movie? LoadMovie(string fileName)
    {
        IVE_Settings.Item item = new IVE_Settings.Item();
        item.id = Path.GetFileNameWithoutExtension(fileName);
        item.path = fileName;
        item.type = IVE_Settings.ItemType.MOVIE;
        CreateMovieOnQuad(item);
        return item.go ? item.go.GetComponent<IVE_Movie>() : null;
    }


    /**
    * Sets the texture of the overlay, sized by ratio
    */
    public Texture? CreateOverlayTexture(GameObject go, float ratio)
    {
        // Needs an Overlay child with a RawImage; without either it returns null and changes
        // nothing.
        Transform t = go.transform.Find("Overlay");
        if (t == null) return null;
        RawImage im = t.GetComponent<RawImage>();
        if (im == null) return null;
        if (ratio > 0)
        {
            // For positive ratios the height is 200: a ratio of 1.5 gives a 300 by 200 texture.
            im.texture = IVE_Main.BookUtils.GetVoidTexture(Mathf.RoundToInt(ratio * 200), 200);
        }
        else
        {
            // Zero or negative ratios use height 300, and the width rounds to 0 or less.
            im.texture = IVE_Main.BookUtils.GetVoidTexture(Mathf.RoundToInt(ratio * 300), 300);
        }

        return im.texture;
    }

    /// <summary>
    /// Swaps in a freshly decoded texture for an existing image item; a missing or non-image file
    /// leaves the old texture silently. Ratio and overlay are not updated.
    /// </summary>
    public void ReloadImage(IVE_Settings.Item item)
    {
        String filepath = GetPath(item);
        if (!File.Exists(filepath))
        {
            return;
        }

        if (MimeTypeMap.GetMimeFamily(filepath) != "image")
        {
            return;
        }

        item.go.transform.Find("Canvas").GetComponent<RawImage>().texture = LoadImage(filepath);
    }

    /// <summary>
    /// A path that exists relative to the working directory is used as given; otherwise it is taken
    /// relative to the directory of IveSceneManager, so "img/a.png" beside a scene file
    /// "/show/scene.xml" becomes "/show/img/a.png".
    /// </summary>
    public string GetPath(IVE_Settings.Item item)
    {
        if (File.Exists(item.path))
            return Path.GetFullPath(item.path);
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(IVE_Main.IveSceneManager), item.path));
    }
}
