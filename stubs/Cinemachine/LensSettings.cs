// Stand-in for Cinemachine.LensSettings (Cinemachine): the lens a virtual camera gives the output camera.
namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
    }
}
