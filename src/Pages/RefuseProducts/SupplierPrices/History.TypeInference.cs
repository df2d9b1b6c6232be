using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace __Blazor.DorsaBex.UI.Pages.RefuseProducts.SupplierPrices.History;

/// <summary>
/// The type-inference helper Razor emits for History's generic MudTable: T is taken from the
/// arguments, so the caller never names it.
/// </summary>
internal static class TypeInference
{
    public static void CreateMudTable_0<T>(RenderTreeBuilder __builder, int seq,
        int __seq0, object id, int __seq1, Func<TableState, CancellationToken, Task<TableData<T>>> ServerData,
        int __seq2, bool Hover, int __seq3, bool Dense, int __seq4, bool Striped, int __seq5, bool Bordered,
        int __seq6, RenderFragment ToolBarContent, int __seq7, RenderFragment HeaderContent, int __seq8, RenderFragment<T> RowTemplate,
        int __seq9, RenderFragment NoRecordsContent, int __seq10, RenderFragment LoadingContent, int __seq11, RenderFragment PagerContent,
        int __seq12, Action<MudTable<T>> refCapture)
    {
        __builder.OpenComponent<MudTable<T>>(seq);
        __builder.AddAttribute(__seq0, "id", id);
        __builder.AddComponentParameter(__seq1, nameof(MudTable<T>.ServerData), ServerData);
        __builder.AddComponentParameter(__seq2, nameof(MudTable<T>.Hover), Hover);
        __builder.AddComponentParameter(__seq3, nameof(MudTable<T>.Dense), Dense);
        __builder.AddComponentParameter(__seq4, nameof(MudTable<T>.Striped), Striped);
        __builder.AddComponentParameter(__seq5, nameof(MudTable<T>.Bordered), Bordered);
        __builder.AddComponentParameter(__seq6, nameof(MudTable<T>.ToolBarContent), ToolBarContent);
        __builder.AddComponentParameter(__seq7, nameof(MudTable<T>.HeaderContent), HeaderContent);
        __builder.AddComponentParameter(__seq8, nameof(MudTable<T>.RowTemplate), RowTemplate);
        __builder.AddComponentParameter(__seq9, nameof(MudTable<T>.NoRecordsContent), NoRecordsContent);
        __builder.AddComponentParameter(__seq10, nameof(MudTable<T>.LoadingContent), LoadingContent);
        __builder.AddComponentParameter(__seq11, nameof(MudTable<T>.PagerContent), PagerContent);
        __builder.AddComponentReferenceCapture(__seq12, value => refCapture((MudTable<T>)value));
        __builder.CloseComponent();
    }
}
