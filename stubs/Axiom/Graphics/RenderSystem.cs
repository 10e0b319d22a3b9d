// Stand-in for the Axiom 3-D engine: the render system's options, the window and its viewports.
// Nothing is drawn.
using System.Collections.Generic;
using Axiom.Configuration;
using Axiom.Core;

namespace Axiom.Graphics
{
    public enum ShadowTechnique
    {
        None,
        StencilModulative,
        StencilAdditive,
        TextureModulative,
    }

    public enum LightType
    {
        Point,
        Directional,
        Spotlight,
    }

    /// <summary>The render system and its options.</summary>
    public class RenderSystem
    {
        private readonly ConfigOptionCollection configOptions = new ConfigOptionCollection();

        public RenderSystem()
        {
            // The options and their choices are fixed here, unlike a real Axiom render system,
            // which builds them from the driver and the display modes the hardware reports.
            configOptions.Add(new ConfigOption("Full Screen", "No", "Yes", "No"));
            configOptions.Add(new ConfigOption("Video Mode", "800 x 600 @ 32-bit colour",
                "640 x 480 @ 32-bit colour", "800 x 600 @ 32-bit colour",
                "1024 x 768 @ 32-bit colour", "1280 x 1024 @ 32-bit colour"));
            configOptions.Add(new ConfigOption("Anti aliasing", "None", "None", "Level 2", "Level 4"));
            configOptions.Add(new ConfigOption("Floating-point mode", "Fastest", "Fastest", "Consistent"));
        }

        public ConfigOptionCollection ConfigOptions { get { return configOptions; } }
    }

    public delegate void ViewportUpdateEventHandler(object sender, ViewportUpdateEventArgs e);

    /// <summary>The viewport about to be updated.</summary>
    public class ViewportUpdateEventArgs : System.EventArgs
    {
        private readonly Viewport viewport;

        public ViewportUpdateEventArgs(Viewport viewport)
        {
            this.viewport = viewport;
        }

        public Viewport Viewport { get { return viewport; } }
    }

    /// <summary>
    /// A part of the window a camera shows, in fractions of the window: left, top, width and
    /// height.
    /// </summary>
    public class Viewport
    {
        private readonly RenderWindow target;
        private float left, top, width, height;

        public Viewport(Camera camera, RenderWindow target, float left, float top, float width, float height, int zOrder)
        {
            Camera = camera;
            this.target = target;
            ZOrder = zOrder;
            IsUpdated = true;
            OverlaysEnabled = true;
            SetDimensions(left, top, width, height);
        }

        public Camera Camera { get; set; }
        public int ZOrder { get; private set; }
        public bool IsUpdated { get; set; }
        public bool OverlaysEnabled { get; set; }
        public ColorEx BackgroundColor { get; set; }

        public float Left { get { return left; } }
        public float Top { get { return top; } }
        public float Width { get { return width; } }
        public float Height { get { return height; } }
        public int ActualWidth { get { return (int)(width * target.Width); } }
        public int ActualHeight { get { return (int)(height * target.Height); } }

        public void SetDimensions(float left, float top, float width, float height)
        {
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// The game's window, of the Video Mode's size, and its viewports.
    /// </summary>
    public class RenderWindow
    {
        private readonly int width;
        private readonly int height;
        private readonly List<Viewport> viewports = new List<Viewport>();

        public RenderWindow(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public event ViewportUpdateEventHandler BeforeViewportUpdate;

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public int NumViewports { get { return viewports.Count; } }

        public Viewport AddViewport(Camera camera)
        {
            return AddViewport(camera, 0, 0, 1, 1, 0);
        }

        public Viewport AddViewport(Camera camera, float left, float top, float width, float height, int zOrder)
        {
            Viewport viewport = new Viewport(camera, this, left, top, width, height, zOrder);
            viewports.Add(viewport);
            return viewport;
        }

        public Viewport GetViewport(int index)
        {
            return viewports[index];
        }

        /// <summary>The viewports in Z order.</summary>
        internal List<Viewport> ViewportsByZOrder
        {
            get
            {
                List<Viewport> sorted = new List<Viewport>(viewports);
                // List.Sort is not stable, so viewports that share a ZOrder come out in no fixed
                // order from one call to the next.
                sorted.Sort((a, b) => a.ZOrder.CompareTo(b.ZOrder));
                return sorted;
            }
        }

        /// <summary>Tells listeners that each updated viewport is about to be drawn.</summary>
        internal void Update()
        {
            foreach (Viewport viewport in ViewportsByZOrder)
            {
                if (viewport.IsUpdated && BeforeViewportUpdate != null)
                {
                    BeforeViewportUpdate(this, new ViewportUpdateEventArgs(viewport));
                }
            }
        }
    }
}
