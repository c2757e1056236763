using System;
using System.Drawing;
using System.Windows.Forms;

namespace RentaZo.DocConverters.XML
{
	/// <summary>
	/// The progress dialog of the update from the sample files, and the place it starts: shown
	/// modally (ShowDialog), it reads the configuration's sample files and DTD, adds the tags,
	/// attributes and entities found to the configuration and closes itself with DialogResult.OK.
	/// Its one bar runs up to GetTagListUpdateMaxProgress, once for the tags and once for the
	/// entities.
	/// </summary>
	public class TaglistUpdateProcessForm : Form
	{
		private XmlFilterConfiguration_v2 config;
		private ProgressBar progressBar = new ProgressBar();
		private long maxProgress;
		private long progress;

		public TaglistUpdateProcessForm(XmlFilterConfiguration_v2 config)
		{
			this.config = config;
			progressBar.Dock = DockStyle.Fill;
			progressBar.Maximum = 1000;
			Controls.Add(progressBar);
			ClientSize = new Size(360, 24);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			maxProgress = config.GetTagListUpdateMaxProgress();
			progress = 0;
			config.ReadTagLists(this);
			config.PopulateHandledTagsFromSampleFiles();
			progress = 0;
			config.ReadEntityLists(this);
			config.PopulateEntityListFromSampleFiles();
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Moves the bar on by this many bytes read.
		/// </summary>
		internal void AddProgress(long bytes)
		{
			progress += bytes;
			progressBar.Value = maxProgress > 0 ? (int)(Math.Min(progress, maxProgress) * progressBar.Maximum / maxProgress) : 0;
			progressBar.Update();
		}
	}
}
