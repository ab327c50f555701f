using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows.Media;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

/// <summary>
/// Cascades itself to its children, so they can find this panel and call AddContent.
/// </summary>
public class DockPanel : Panel
{
	#region Life Cycle ----------------------------------------------------------------------------

	protected override async Task OnFirstInit()
	{
		await FirstInit(Parent);

		BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding,
			value => WriteBackground(value), () => ReadBackground(), Binding<Brush>.OneWay, "DockPanel.Background");

		// Applies the initial background from the bound source after the binding is resolved.
		await InvokeAsync(()=>BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

		// Init completion is marked here only; the empty override below blocks earlier marking by
		// the base.
		base.SetIsFirstInitCompleted();
	}

	protected override void SetIsFirstInitCompleted()
	{
		// Do nothing
	}

	// Add Content

	public void AddContent()
	{
		// Children call this after registering, forcing a re-render so the new child appears.
		StateHasChanged();
	}

	/// <summary>
	/// Registers a child wrapper, in markup order, then re-renders.
	/// </summary>
	public void AddContent(DockPanelContainer container)
	{
		Containers.Add(container);
		AddContent();
	}

	#endregion ------------------------------------------------------------------------------------

	#region Properties ----------------------------------------------------------------------------

	// Type

	protected override string DisplayType => string.Empty;

	// Layout

	private readonly List<DockPanelContainer> Containers = new();

	/// <summary>
	/// The child that fills what the docked ones leave: the last one, while LastChildFill.
	/// </summary>
	private int FillIndex => LastChildFill ? Containers.Count - 1 : -1;

	/// <summary>
	/// An undocked child that does not fill docks left, as in WPF.
	/// </summary>
	private string DockOf(int index) => Containers[index].Dock == "None" ? "Left" : Containers[index].Dock;

	private int DockCount(string dock) => Enumerable.Range(0, Containers.Count).Count(i => i != FillIndex && DockOf(i) == dock);

	/// <summary>
	/// One auto track for each child docked on a side, and a 1fr track for the middle.
	/// </summary>
	public override string RawStyle =>
		$"grid-template-columns: {Tracks(DockCount("Left"), DockCount("Right"))}; grid-template-rows: {Tracks(DockCount("Top"), DockCount("Bottom"))}; " + base.RawStyle;

	private static string Tracks(int before, int after) => string.Join(" ", Enumerable.Repeat("auto", before).Append("1fr").Concat(Enumerable.Repeat("auto", after)));

	/// <summary>
	/// The grid area of a child: each docked child takes the next track on its side of what the
	/// children before it left, and the filling child takes the rest.
	/// </summary>
	public string CellStyle(DockPanelContainer container)
	{
		int index = Containers.IndexOf(container);
		if (index < 0)
			return string.Empty;

		int columns = DockCount("Left") + 1 + DockCount("Right"), rows = DockCount("Top") + 1 + DockCount("Bottom");
		int left = 1, right = columns + 1, top = 1, bottom = rows + 1;
		for (int i = 0; i < index; i++)
		{
			if (i == FillIndex)
				continue;
			switch (DockOf(i))
			{
				case "Left": left++; break;
				case "Right": right--; break;
				case "Top": top++; break;
				case "Bottom": bottom--; break;
			}
		}

		switch (index == FillIndex ? "Fill" : DockOf(index))
		{
			case "Left": right = left + 1; break;
			case "Right": left = right - 1; break;
			case "Top": bottom = top + 1; break;
			case "Bottom": top = bottom - 1; break;
		}

		return $"grid-row: {top} / {bottom}; grid-column: {left} / {right}; ";
	}

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		#region Markup

		__builder.OpenComponent<Microsoft.AspNetCore.Components.CascadingValue<System.Windows.Controls.DockPanel>>(0);
		__builder.AddAttribute(1, "Value", this);
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {
			__builder2.AddMarkupContent(3, "\r\n\r\n");

			// Visibility is checked inside the cascade, so children keep the cascading value while
			// hidden.
			if (IsVisible)
			{
				__builder2.AddContent(4, "    ");
				__builder2.OpenElement(5, "div");
				// Laid out as a CSS grid.
				__builder2.AddAttribute(6, "style", "display: grid; justify-items: stretch; align-items: stretch; " + FrameworkStyle);
				__builder2.AddElementReferenceCapture(7, __value => {Self = __value;});
				__builder2.AddMarkupContent(8, "\r\n        ");
				__builder2.AddContent(9, ChildContent);
				__builder2.AddMarkupContent(10, "\r\n    ");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(11, "\r\n");
			}

			__builder2.AddMarkupContent(12, "    \r\n");
		}));
		__builder.CloseComponent();

		#endregion
	}

	#endregion ------------------------------------------------------------------------------------

	#region Parameters ----------------------------------------------------------------------------

	// Parameter Parent

	[CascadingParameter]
	public override IFrameworkElementParent Parent { get; set; }

	// Parameter ChildContent

	[Parameter]
	public RenderFragment ChildContent { get; set; }

	// Parameter LastChildFill

	[Parameter]
	public bool LastChildFill { get; set; } = true;

	#endregion ------------------------------------------------------------------------------------
}
