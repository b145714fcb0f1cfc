/*
 * Provides a machine identifier as a string.
 */
namespace Caltavio.VidSeg.Client.Native.Service
{
    public interface IHardwareService
    {
        string GetMachineGuid();
    }
}
