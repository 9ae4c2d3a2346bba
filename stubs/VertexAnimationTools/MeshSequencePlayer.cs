// Stand-in for Vertex Animation Tools 3.0 (VertexAnimationTools_30): a mesh-sequence player's clock (frames not drawn).
using UnityEngine;

namespace VertexAnimationTools_30
{
    public enum AutoPlaybackTypeEnum { Inactive, Loop, PingPong }

    public class MeshSequence
    {
        public int FramesCount;
    }

    /// <summary>
    /// Plays NormalizedTime (0..1) over Length seconds while PlaybackMode is not Inactive: Loop
    /// wraps round, PingPong turns back at either end.
    /// </summary>
    public class MeshSequencePlayer : MonoBehaviour
    {
        public MeshSequence meshSequence = new MeshSequence();
        public AutoPlaybackTypeEnum PlaybackMode = AutoPlaybackTypeEnum.Loop;
        public float FramesPerSecond = 30f;
        public float NormalizedTime;
        float direction = 1f;

        public float Length => FramesPerSecond > 0 ? meshSequence.FramesCount / FramesPerSecond : 0f;

        void Update()
        {
            if (PlaybackMode == AutoPlaybackTypeEnum.Inactive || Length <= 0f)
                return;
            NormalizedTime += direction * Time.deltaTime / Length;
            if (PlaybackMode == AutoPlaybackTypeEnum.Loop)
            {
                NormalizedTime -= Mathf.Floor(NormalizedTime);
            }
            else if (NormalizedTime > 1f || NormalizedTime < 0f)
            {
                direction = -direction;
                NormalizedTime = Mathf.Clamp01(NormalizedTime);
            }
        }
    }
}
