/*
 * Renders a MudBlazor error alert, built in code rather than Razor markup, whose message ends with
 * a link that reloads the whole page in the browser.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DorsaBex.UI.Components;

[Authorize]
public class GenericError : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0 to 8 are fixed literals so Blazor's diffing can match frames
        // between renders, and they must not be computed at runtime.
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "id", "error");
        builder.AddComponentParameter(2, "Severity", Severity.Error);
        builder.AddAttribute(
            3,
            "ChildContent",
            (RenderFragment)(
                alert =>
                {
                    // The alert body is a nested render fragment, so its builder adds frames
                    // inside the MudAlert.
                    alert.OpenComponent<MudText>(4);
                    alert.AddComponentParameter(5, "Typo", Typo.body1);
                    alert.AddAttribute(
                        6,
                        "ChildContent",
                        (RenderFragment)(
                            text =>
                            {
                                text.AddContent(7, "An error has occured, ");
                                // Markup content is inserted as raw, unescaped HTML, and the link
                                // runs window.location.reload() instead of Blazor navigation.
                                text.AddMarkupContent(
                                    8,
                                    "<a style=\"color: var(--mud-palette-error);\" href=\"javascript:window.location.reload();\">reload</a>"
                                );
                            }
                        )
                    );

                    alert.CloseComponent();
                }
            )
        );

        // Each OpenComponent needs a matching CloseComponent, closed innermost first.
        builder.CloseComponent();
    }
}
