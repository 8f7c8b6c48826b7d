/*
 * A date filter that can be rendered, with From and To bounds and a check for whether a date lies
 * in range.
 */
using ALBELOR.UI.React;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public interface IDateFilter
    {
        DateOnly From { get;  }
        DateOnly To { get;  }

        bool IsInRange(DateOnly date);
        VNode Render();
    }
