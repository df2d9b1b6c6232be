using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DorsaBex.UI.Components;

#pragma warning disable CS1591
/// <summary>
/// Limits this component to signed-in users.
/// </summary>
[Authorize]
public class GenericError : ComponentBase
{
    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match frames between renders;
    /// keep them constant and increasing rather than computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudAlert>(0);
        __builder.AddComponentParameter(1, "id", "error");
        __builder.AddComponentParameter(2, "Severity", (object)global::MudBlazor.Severity.Error);
        __builder.AddAttribute(
            3,
            "ChildContent",
            (RenderFragment)(
                __builder2 =>
                {
                    __builder2.OpenComponent<MudText>(4);
                    __builder2.AddComponentParameter(5, "Typo", (object)global::MudBlazor.Typo.body1);
                    __builder2.AddAttribute(
                        6,
                        "ChildContent",
                        (RenderFragment)(
                            __builder3 =>
                            {
                                __builder3.AddContent(7, "An error has occured, ");
                                // AddMarkupContent inserts this string as raw HTML, unlike
                                // AddContent, which encodes its text.
                                __builder3.AddMarkupContent(
                                    8,
                                    "<a style=\"color: var(--mud-palette-error);\" href=\"javascript:window.location.reload();\">reload</a>"
                                );
                            }
                        )
                    );

                    // Each OpenComponent needs a matching CloseComponent at the same level, or the
                    // render tree is malformed.
                    __builder2.CloseComponent();
                }
            )
        );

        __builder.CloseComponent();
    }
}
