// Stand-in for namespaces the scripts import and use nothing from. A namespace reaches another assembly only through
// a type in it, so each holds one internal placeholder.
namespace FenveTia { internal class Placeholder { } }
namespace SRVR3 { internal class Placeholder { } }
namespace EasyRoads3D { internal class Placeholder { } }
namespace UnityEngine.UI { internal class Placeholder { } }
