// The prefabs that IVE_Loader and BookUtils load with Resources.Load, with the children and components they look up.
using InfiniteWheel;
using Klak.Ndi;
using RenderHeads.Media.AVProLiveCamera;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace IveStart
{
    public static partial class Scenes
    {
        static void Prefabs()
        {
            GameObject image = Item("ImageCanvas");
            Go("Canvas", image.transform).AddComponent<RawImage>();
            Overlay(image);
            Resources.Register("ImageCanvas", image);

            GameObject quad = Item("MovieOnQuad");
            quad.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            quad.AddComponent<IVE_Movie>().MoviePlayer = quad.AddComponent<VideoPlayer>();
            Overlay(quad);
            Resources.Register("MovieOnQuad", quad);

            // Its components are copied onto the object that the movie plays on.
            GameObject onObject = Go("MovieOnObject");
            onObject.AddComponent<VideoPlayer>();
            onObject.AddComponent<IVE_Movie>();
            Resources.Register("MovieOnObject", onObject);

            GameObject ndi = Item("NdiOnQuad");
            ndi.AddComponent<NdiReceiver>();
            Overlay(ndi);
            Resources.Register("NdiOnQuad", ndi);

            GameObject video = Item("VideoCanvas");
            video.AddComponent<IVE_Video>();
            GameObject videoCanvas = Go("Canvas", video.transform);
            videoCanvas.AddComponent<MeshRenderer>();
            videoCanvas.AddComponent<AVProLiveCameraMaterialApply>();
            Overlay(video);
            Resources.Register("VideoCanvas", video);

            // BookCanvas › Canvas › IVE_Book (BookUtils.GetBookTransform): the book with its left and right page, their shadows
            // and a first paper.
            GameObject bookItem = Item("BookCanvas");
            GameObject bookCanvas = Go("Canvas", bookItem.transform);
            bookCanvas.AddComponent<Canvas>();
            GameObject bookGo = Go("IVE_Book", bookCanvas.transform);
            IVE_BookPro book = bookGo.AddComponent<IVE_BookPro>();
            bookGo.AddComponent<AutoFlip>();
            book.LeftPageTransform = Go("LeftPage", bookGo.transform).AddComponent<RectTransform>();
            book.RightPageTransform = Go("RightPage", bookGo.transform).AddComponent<RectTransform>();
            book.LeftPageShadow = Ui<Image>("LeftPageShadow", book.LeftPageTransform);
            book.RightPageShadow = Ui<Image>("RightPageShadow", book.RightPageTransform);
            book.Shadow = Ui<Image>("Shadow", bookGo.transform);
            book.ShadowLTR = Ui<Image>("ShadowLTR", bookGo.transform);
            book.papers.Add(new BookUtility.Paper { Front = Page("Page0", bookGo), Back = Page("Page1", bookGo) });
            book.Overlay = Go("Overlay");
            book.Overlay.AddComponent<RawImage>();
            book.Overlay.transform.SetParent(bookGo.transform, false);
            Resources.Register("BookCanvas", bookItem);
        }

        // The parts every item prefab has: the item, its place on a wheel, its foreground animation and a collider to pick it.
        static GameObject Item(string name)
        {
            GameObject go = Go(name);
            go.AddComponent<IVE_Item>();
            go.AddComponent<InfiniteWheelItem>().itemBody = go;
            go.AddComponent<IVE_Animation>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        // The transparent layer drawn over an item (IVE_Loader.CreateOverlayTexture).
        static void Overlay(GameObject go) => Go("Overlay", go.transform).AddComponent<RawImage>();

        static GameObject Page(string name, GameObject book)
        {
            GameObject page = Go(name, book.transform);
            page.AddComponent<RectTransform>();
            page.AddComponent<RawImage>();
            return page;
        }
    }
}
