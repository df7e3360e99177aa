// Stand-in for namespaces of Intuit's QuickBooks Online SDK that FenmeNex_Web imports but uses nothing of.
namespace Intuit.Ipp.LinqExtender { static class Placeholder { } }
namespace Intuit.Ipp.Exception { static class Placeholder { } }
