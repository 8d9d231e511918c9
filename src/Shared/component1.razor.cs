/*
 * Renders a single fixed div as raw markup through the render tree builder, with no parameters,
 * state or events.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Identity.PWA.Shared
{
    public class Component1 : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div>\r\n injaaa\r\n</div>");
        }
    }
}
