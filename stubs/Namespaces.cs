// Stand-in for namespaces of the maker's libraries and of the obfuscator that the game imports without using
// anything in them: each holds one internal marker, since a namespace with no type is not seen from another assembly.

namespace Acme.Gui.Enums
{
    internal class Marker
    {
    }
}

namespace Acme.Gui.Models
{
    internal class Marker
    {
    }
}

namespace Plugins.Extensions.Acme.Analytic
{
    internal class Marker
    {
    }
}

namespace Plugins.Extensions.Acme.Utils
{
    internal class Marker
    {
    }
}

namespace Obfuscator.Attributes
{
    internal class Marker
    {
    }
}
