// Stand-in for namespaces of Microsoft.Owin.Security that FenmeNex_Web imports but uses nothing of.
namespace Microsoft.Owin.Security.DataHandler { static class Placeholder { } }
