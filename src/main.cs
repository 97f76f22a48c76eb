/*
 * A Windows Forms viewer shows face images from a target data file, 100 per page, in a 10-by-10
 * grid of picture boxes with name labels underneath. Face data is loaded into Module1 from the
 * target file, and the name list is rebuilt through BushouNameList_Importer, on activation and on
 * first show; a file watcher reloads the face data when the file is written. Keys move the page,
 * export every face to BMP files, or launch an external importer. The boxes, labels, page start
 * and name list sit in static fields, so every instance shares them. The boxes must be built
 * before UpdatePictureBoxList indexes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal partial class BushouNameList_Importer
{
	private unsafe sbyte* szBushouTargetFileName;
	//! Main List of Full-Name
	private List<string> lstStrFullName;

	/// <summary>
	/// The list is created before BushouNameList_Import runs, so that call can already add to it,
	/// and the list is ready when construction returns.
	/// </summary>
	public BushouNameList_Importer()
	{
		lstStrFullName = new List<string>();
		BushouNameList_Import();
	}

	/// <summary>
	/// Returns the field itself, so callers share this instance's list rather than getting a
	/// separate one.
	/// </summary>
	public List<string> GetBushouFullNameList()
	{
		return lstStrFullName;
	}
}

internal class KaoswapFaceViewer : Form
{
	// widely shared the following data-instances

	// definition of KaoswapFaceViewer properties which handle item
	private static List<PictureBox> pbList;
	private static List<Label> lbList;
	/// <summary>
	/// Read as the face count for paging and export; while it is 0, paging stays on the first page
	/// and export writes no files.
	/// </summary>
	public static int BUSHOU_NUM = 0;

	// definition of KaoswapFaceViewer properties which can handle Kaoswap
	private FileSystemWatcher watcher;
	/// <summary>
	/// Index of the first face on the current page, kept between 0 and the last page start by
	/// form_KeyDown.
	/// </summary>
	private static int iBushouStartPosition = 0;
	private static string outDirName = "kao_3bit";
	private static string importer = "KaoswapFaceImporter.exe";
	private static string strFontName = "MS Gothic";
	private static string strTargetFile;
	private static BushouNameList_Importer bsNameListImporter;
	private static List<string> strBushouFullNameList;

	public KaoswapFaceViewer(string strTargetFileName)
	{
		// If setup throws, the half-built form is disposed and the exception is rethrown to the
		// caller.
		try
		{
			KeyPreview = true;
			iBushouStartPosition = 0;
			strTargetFile = strTargetFileName;

			// Activated fires each time the form regains focus, so the file and names are reloaded
			// on every activation, not just once.
			this.Activated += new EventHandler(form_Activated);
			this.Shown += new EventHandler(form_Shown);

			SetFormAttribute();
		}
		catch
		{
			Dispose();
			throw;
		}
	}

	private void form_Activated(object o, EventArgs e)
	{
		Module1.ImportKaoDataFileToProgramStruct(strTargetFile);
		// Each call builds a new importer, replacing the shared name list that GetLabelText reads.
		InitBushouNameList();
	}

	private void form_Shown(object o, EventArgs e)
	{
		//! Drawer for To-PictureBox
		InitPictureBoxList();

		// Boxes must exist before the first fill; Shown may come before the first Activated (as
		// under Mono), so the data and name list are loaded here too.
		form_Activated(o, e);
		UpdatePictureBoxList(0);
		InitFileWatcher();
	}

	private void SetFormAttribute()
	{
		this.StartPosition = FormStartPosition.Manual;
		// Sized to hold the 10 columns and 10 rows of cells built by InitPictureBoxList.
		this.Width = 830;
		this.Height = 1022;
		this.MaximizeBox = false;

		this.KeyDown += new KeyEventHandler(form_KeyDown);
	}

	private void InitBushouNameList()
	{
		bsNameListImporter = new BushouNameList_Importer();
		strBushouFullNameList = bsNameListImporter.GetBushouFullNameList();
	}

	private void InitPictureBoxList()
	{
		this.SuspendLayout();

		pbList = new List<PictureBox>();
		lbList = new List<Label>();
		PictureBox pb;
		Label lb;
		int x, y;
		int count = 0;

		// Rows start at y 2, 100, …, 884 and columns at x 10, 90, …, 730, so the loops build 10 ×
		// 10 = 100 cells, matching the page step of 100 in form_KeyDown.
		for (y = 2; y < 982; y += 98)
		{
			for (x = 10; x < 810; x += 80) // upper bound for width "= 810"
			{
				// Add PictureBox
				pb = new PictureBox();
				pb.Width = Module1.iFaceWidth;
				pb.Height = Module1.iFaceHeight;
				pb.Left = x;
				pb.Top = y;
				pb.Image = null;
				// The Tag records the cell's position, 0 to 99, in fill order: row by row, left to
				// right.
				pb.Tag = count;

				pbList.Add(pb);
				this.Controls.Add(pb);


				// Add Label
				lb = new Label();
				lb.Parent = pb;
				lb.Width = 74;
				lb.Height = 20;
				// The label is 74 wide and starts 5 pixels left of its box, so it stretches a
				// little past both sides of the face.
				lb.Left = pb.Left - 5;
				lb.Top = pb.Bottom - 1;
				lb.Text = "";
				lb.TextAlign = ContentAlignment.TopCenter;
				lb.Font = new Font(strFontName, 7);

				lbList.Add(lb);
				this.Controls.Add(lb);

				count++;
			}
		}
		this.ResumeLayout();
	}

	/// <summary>
	/// Builds a name line plus a 1-based, zero-padded number; for ID 41 named "ABCDEFG" it returns
	/// "ABCDE…" then "└ 0042 ┘". IDs outside the name list get only the number, such as "0042".
	/// </summary>
	private string GetLabelText(int iBushouID)
	{
		if (0 <= iBushouID && iBushouID < strBushouFullNameList.Count)
		{
			string strName = strBushouFullNameList[iBushouID];

			// Names of up to 6 characters are kept whole; longer ones are cut to 5 characters plus
			// an ellipsis, so the shown name never exceeds 6.
			if (strName.Length > 6)
			{
				strName = strName.Substring(0, 5) + "…";
			}
			return strName + "\n" + String.Format("└ {0:D4} ┘", iBushouID + 1);
		}

		return String.Format("{0:D4}", iBushouID + 1);
	}

	/// Update PictureBoxList by StartBushouID
	private void UpdatePictureBoxList(int iStartBushouID)
	{
		this.SuspendLayout();

		int i = 0;
		// The guard keeps the do-while loop from indexing an empty list when no boxes exist.
		if (0 < pbList.Count)
		{
			do
			{
				int iBushouID = iStartBushouID + i;

				// Every box is filled, even past the last face; for those IDs the label falls back
				// to the number alone.
				pbList[i].Image = Module1.GetBushouFaceImage(iBushouID);
				lbList[i].Text = GetLabelText(iBushouID);

				i++;
			} while (i < pbList.Count);
		}
		this.ResumeLayout();
	}

	private void InitFileWatcher()
	{
		watcher = new FileSystemWatcher();
		// Watches the target file's own folder for the file's name.
		watcher.Path = Path.GetDirectoryName(Path.GetFullPath(strTargetFile));
		watcher.Filter = Path.GetFileName(strTargetFile);
		watcher.NotifyFilter = NotifyFilters.LastWrite;
		watcher.IncludeSubdirectories = false;
		// Changed events are raised on the form's thread, so watcher_Changed can safely update the
		// controls.
		watcher.SynchronizingObject = this;
		watcher.Changed += new FileSystemEventHandler(watcher_Changed);
		watcher.EnableRaisingEvents = true;
	}

	private void form_KeyDown(object sender, KeyEventArgs e)
	{
		// The old start is kept so the grid is redrawn only when the page actually moved; for
		// example, Left on the first page changes nothing.
		int iOldPos = iBushouStartPosition;
		// Last page start, the greatest multiple of 100 below the face count: with 1234 faces it is
		// 1200, with exactly 1200 it is 1100, and with none it is 0.
		int iBushouStartPosition_max = (BUSHOU_NUM - 1) / 100 * 100;
		switch (e.KeyCode)
		{
			case Keys.Left:
			case Keys.Up:
			case Keys.PageUp:
				iBushouStartPosition -= 100;
				break;
			case Keys.Right:
			case Keys.Down:
			case Keys.PageDown:
				iBushouStartPosition += 100;
				break;
			case Keys.Home:
				iBushouStartPosition = 0;
				break;

			case Keys.End:
				iBushouStartPosition = iBushouStartPosition_max;
				break;
			default:
				break;
		}
		// Moves are clamped after the switch: with 1234 faces and start 1200, Right gives 1300,
		// which is clamped back to 1200.
		if (iBushouStartPosition < 0)
		{
			iBushouStartPosition = 0;
		}
		if (iBushouStartPosition > iBushouStartPosition_max)
		{
			iBushouStartPosition = iBushouStartPosition_max;
		}

		if (e.KeyCode == Keys.O)
		{
			if (MessageBox.Show("全ての顔を " + outDirName + " ディレクトリへと出力しますか？", "確認", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// The output folder is relative to the current working directory, not to the
				// target file.
				if (!Directory.Exists(outDirName))
				{
					Directory.CreateDirectory(outDirName);
				}
				OutputAllFaceToBmp();
			}
		}
		else if (e.KeyCode == Keys.I)
		{
			if (File.Exists(importer))
			{
				if (MessageBox.Show("全ての顔を " + outDirName + " ディレクトリから " + strTargetFile + " へと取込しますか？", "確認", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					Process.Start(importer);
				}
			}
		}

		if (iOldPos != iBushouStartPosition)
		{
			UpdatePictureBoxList(iBushouStartPosition);
		}
	}

	/// <summary>
	/// Writes face i to kao_3bit\ with a 1-based four-digit name, e.g. face 0 becomes 0001.bmp; a
	/// failed save shows its message and the loop goes on to the next face.
	/// </summary>
	private void OutputAllFaceToBmp()
	{
		int i;
		string strFileName;
		int iErrCount = 0; // count of errored number
		for (i = 0; i < BUSHOU_NUM; i++)
		{
			Image img = Module1.GetBushouFaceImage(i);
			strFileName = String.Format(outDirName + "\\{0:D4}.bmp", i + 1);

			try
			{
				img.Save(strFileName);
			}
			catch (Exception err)
			{
				iErrCount++;
				MessageBox.Show(err.Message + "\n" + strFileName);
			}
		}
		MessageBox.Show("完了");
	}

	private void watcher_Changed(object sender, FileSystemEventArgs e)
	{
		Trace.WriteLine(e.Name);
		// Only the face data is reloaded here; the name list stays as it was built at the last
		// activation.
		Module1.ImportKaoDataFileToProgramStruct(strTargetFile);
		UpdatePictureBoxList(iBushouStartPosition);
	}
}
