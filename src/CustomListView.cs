/*
 * A ListView that paints through an off-screen buffer so redraws do not flicker. Both constructors
 * set the same paint styles before creating the component container, and Dispose later releases
 * that container.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GarsaVik
{
    /// <summary>
    /// 响应application paint messages的自定义ListView(防止自绘或者绘图时经常出现的闪烁问题)
    /// </summary>
    public class CustomListView : ListView
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// .ctor
        /// </summary>
        public CustomListView()
        {
            // Trigger AppPaint
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            // UpdateStyles applies the style bits just set to the control, so buffered painting
            // takes effect.
            UpdateStyles();
            InitializeComponent();
        }

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="container"></param>
        public CustomListView(IContainer container)
        {
            // Trigger AppPaint
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            // Registering with the given container lets that container dispose this control
            // together with its other components.
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Only the component container is released here, and only on an explicit Dispose; the
            // base ListView cleanup runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
