// Namespaces that first-commit files import but that hold no types of this program.

namespace Evtetro.WMS.Desktop.Extensions { }
