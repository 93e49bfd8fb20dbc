// Stand-in for Cinemachine.CinemachineCore (Cinemachine): the pipeline stages the brain runs extensions after.
namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public enum Stage
        {
            Body,
            Aim,
            Noise,
            Finalize
        }
    }
}
