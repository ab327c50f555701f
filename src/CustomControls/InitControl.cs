/*
 * Draws an overlay div that keeps the init-control-init class until it is closed, then switches to
 * init-control-closed. It closes on its own mouse down, or when the first other element in the
 * same parent grid cell changes: a CheckBox being checked or unchecked, a ComboBox selection, or a
 * TextBox edit. Those change handlers are attached once, after a render.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WpfLayout;
using WpfLayout.Blazor;

namespace CustomControls
{
    public class InitControl : ControlElement
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }
        /// <summary>
        /// The cascaded grid is used to find the elements that share this control's cell. Without
        /// it, or when Parent is not a GridContent, no handlers are installed.
        /// </summary>
        [CascadingParameter]
        public Grid? ParentGrid { get; set; }
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
        }

        /// <summary>
        /// Handlers are installed after rendering rather than in OnFirstInit, and the flag stops
        /// them from being attached again on later renders.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if(!IsHandlerInstalled)
            {
                IsHandlerInstalled = true;
                InstallHandlers();
            }
        }

        private bool IsHandlerInstalled;

        private void InstallHandlers()
        {
            if(Parent is GridContent grid && ParentGrid is not null)
            {
                // Only the first sibling is examined; any other kind of element leaves the control
                // open until it is clicked.
                ParentGrid.GetSiblingsSameCell(grid, out List<FrameworkElement> others);
                if(others.Count > 0)
                {
                    FrameworkElement control = others[0];
                    if(control is CheckBox checkbox)
                    {
                        checkbox.Checked += OnCheckChanged;
                        checkbox.Unchecked += OnCheckChanged;
                    }
                    else if(control is ComboBox comboBox)
                    {
                        comboBox.SelectionChanged += OnSelectionChanged;
                    }
                    else if(control is TextBox textBox)
                    {
                        textBox.TextChanged += OnTextChanged;
                    }
                }
            }
        }

        private void OnCheckChanged(object sender, RoutedEventArgs args)
        {
            Close();
        }
        private void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            Close();
        }
        private void OnTextChanged(object sender, RoutedEventArgs args)
        {
            Close();
        }

        private bool IsClosed;

        public string ElementClass
        {
            get
            {
                return IsClosed ? "init-control-closed" : "init-control-init";
            }
        }

        /// <summary>
        /// Closes the control before passing the event on to the base handler.
        /// </summary>
        public override void OnMouseDown()
        {
            Close();
            base.OnMouseDown();
        }

        /// <summary>
        /// Closing is one-way, since nothing resets IsClosed. InvokeAsync runs the re-render on the
        /// component's dispatcher, because the change events may fire from outside it.
        /// </summary>
        private void Close()
        {
            IsClosed = true;
            InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if(IsVisible)
            {
            __builder.AddContent(0, "    ");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", ElementClass);
            __builder.AddAttribute(3, "style", FrameworkStyle);
            __builder.AddAttribute(4, "onmousedown",  EventCallback.Factory.Create<MouseEventArgs>(this,  OnMouseDown));
            __builder.AddElementReferenceCapture(5, __value => { Self = __value; });
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\r\n");
            }
            else
            {
                ResetSelf();
            }
        }

        /// <summary>
        /// These three overrides return empty strings, so no display, opacity or hit-test fragment
        /// comes from them.
        /// </summary>
        protected override string DisplayType
        {
            get => string.Empty;
        }

        protected override string OpacityString
        {
            get => string.Empty;
        }

        protected override string HitTestString
        {
            get => string.Empty;
        }
    }
}
