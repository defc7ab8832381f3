// Namespaces that files of this program import but that hold no types of it.

namespace Evtetro.WMS.Desktop.Extensions { }
