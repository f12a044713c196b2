// Stand-in for namespaces that src/ only imports (Pool Boss, PoolManager, LeanPool, Unity Assertions): each just has to exist.
namespace DarkTonic.PoolBoss { internal static class NamespacePlaceholder { } }
namespace PathologicalGames { internal static class NamespacePlaceholder { } }
namespace Lean.Pool { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Assertions { internal static class NamespacePlaceholder { } }
