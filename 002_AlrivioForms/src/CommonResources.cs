/*
 * Holds two shared image lists, NutImages and MiscIcons, loaded from the component's embedded
 * resources. Both lists are created inside the components container, so disposing the component
 * disposes them too. The static Instance supplies one shared copy, built when the type is
 * initialized.
 */
namespace Alrivio.Forms
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class CommonResources : System.ComponentModel.Component
	{
		public System.Windows.Forms.ImageList NutImages;
		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.ImageList MiscIcons;

		/// <summary>
		/// Adding itself to the container ties this component's disposal to the container's.
		/// </summary>
		public CommonResources(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public CommonResources()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommonResources));
			this.NutImages = new System.Windows.Forms.ImageList(this.components);
			this.MiscIcons = new System.Windows.Forms.ImageList(this.components);
			// 
			// NutImages
			// 
			this.NutImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("NutImages.ImageStream")));
			this.NutImages.TransparentColor = System.Drawing.Color.Transparent;
			this.NutImages.Images.SetKeyName(0, "subset.ico");
			this.NutImages.Images.SetKeyName(1, "outsource.ico");
			this.NutImages.Images.SetKeyName(2, "list.ico");
			this.NutImages.Images.SetKeyName(3, "slate.ico");
			this.NutImages.Images.SetKeyName(4, "report.ico");
			this.NutImages.Images.SetKeyName(5, "labelprint.ico");
			this.NutImages.Images.SetKeyName(6, "bulkop.ico");
			this.NutImages.Images.SetKeyName(7, "cs.ico");
			this.NutImages.Images.SetKeyName(8, "graph.ico");
			// 
			// MiscIcons
			// 
			this.MiscIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("MiscIcons.ImageStream")));
			this.MiscIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.MiscIcons.Images.SetKeyName(0, "x.bmp");
			this.MiscIcons.Images.SetKeyName(1, "closeup.bmp");
		}
		#endregion

		/// <summary>
		/// Created by the static initializer through the parameterless constructor, so it belongs
		/// to no container.
		/// </summary>
		public static CommonResources Instance = new CommonResources();
	}
}
