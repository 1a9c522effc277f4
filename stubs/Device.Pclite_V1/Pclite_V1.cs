// Stand-in for the host's device assembly: the device view of the Pclite_V1 device type.
// Everything it shows comes from DeviceBase in the host stand-in.
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;

namespace Siemens.Welrator.Hmi.Utah.Device
{
    public class Pclite_V1 : DeviceBase
    {
    }
}
