using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.UI.React;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shop.Tests;

/// <summary>
/// Each test starts the shop anew, as a host does at its start, so the projections start empty.
/// </summary>
public abstract class ShopTest
{
    protected ShopTest() => ShopContext.Start();

    /// <summary>The first node with this text (and kind), failing the test when there is none.</summary>
    protected static VNode Get(VNode root, string text, string? kind = null)
        => root.Find(text, kind) ?? throw new Xunit.Sdk.XunitException($"no {kind ?? "node"} '{text}' in:\n{root}");
}
