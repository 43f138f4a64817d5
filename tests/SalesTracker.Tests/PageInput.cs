using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;

namespace SalesTracker.Tests
{
    /// <summary>
    /// Fills a page's MudBlazor fields the way a user does, found by their labels.
    /// </summary>
    public static class PageInput
    {
        public static void Type(this IRenderedComponent<IComponent> cut, string label, string value)
            => cut.FindComponents<MudTextField<string>>().Single(x => x.Instance.Label == label).Find("input,textarea").Change(value);

        public static void Number<TValue>(this IRenderedComponent<IComponent> cut, string label, TValue value)
            => cut.FindComponents<MudNumericField<TValue>>().Single(x => x.Instance.Label == label).Find("input").Change(value.ToString());

        public static Task Pick<TValue>(this IRenderedComponent<IComponent> cut, string label, TValue value)
        {
            var select = cut.FindComponents<MudSelect<TValue>>().Single(x => x.Instance.Label == label);
            return cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(value));
        }

        /// <summary>
        /// The text of the page's table with its white space taken out.
        /// </summary>
        public static string TableText(this IRenderedComponent<IComponent> cut)
            => Regex.Replace(cut.Find("table").TextContent, @"\s+", "");

        public static void Press(this IRenderedComponent<IComponent> cut, string text)
            => cut.FindAll("button").First(x => x.TextContent.Trim() == text).Click();

        /// <summary>
        /// Clicks a button (0 for the first) in the table row that shows the text. Finding and
        /// clicking run together, so a reload that lands in between cannot leave a stale button.
        /// </summary>
        public static void PressInRow(this IRenderedComponent<IComponent> cut, string text, int button)
            => cut.InvokeAsync(() => cut.FindAll("tr").Single(x => x.TextContent.Contains(text)).QuerySelectorAll("button")[button].Click()).Wait();

        /// <summary>
        /// The messages the snackbar shows.
        /// </summary>
        public static IEnumerable<string> Snackbars(this BunitContext context)
            => context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(x => x.Message);
    }
}
