/*
 * Drives a real KaoswapFaceViewer through file reading, face drawing, name labels, paging keys,
 * export, the importer prompt and reloading, each test in a fresh temporary working folder.
 * WriteFaces builds a face file in the three-plane format, and IsFace checks a shown bitmap pixel
 * by pixel against the same ColorOf pattern, so each face's index can be told from its pixels.
 * Show waits until the form has built its 100 picture boxes. Press feeds keys straight into
 * OnKeyDown, and Answer clicks message boxes from a timer while a key handler waits on them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Each test shows a real KaoswapFaceViewer on its own thread; the class's tests run one at a time.
public class KaoswapFaceViewerTests : IDisposable
{
	// Colour numbers 0..7 as the face format gives them.
	private static readonly Color[] colors = { Color.Black, Color.Blue, Color.Red, Color.Magenta, Color.Lime, Color.Cyan, Color.Yellow, Color.White };
	/// <summary>
	/// Kept before the constructor moves into the temporary folder, so Dispose can return there.
	/// </summary>
	private readonly string strOldFolder = Directory.GetCurrentDirectory();
	private readonly string strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	private readonly List<string> lstMessages = new List<string>();

	public KaoswapFaceViewerTests()
	{
		Directory.CreateDirectory(strFolder);
		// Relative names such as BushouNameList.txt and kao_3bit resolve in this folder, for both
		// the viewer and the tests.
		Directory.SetCurrentDirectory(strFolder);
	}

	public void Dispose()
	{
		Directory.SetCurrentDirectory(strOldFolder);
		// The recursive delete also removes any exported folder and files.
		Directory.Delete(strFolder, true);
	}

	private static int ColorOf(int iFace, int x, int y)
	{
		// Each face is the same diagonal stripe pattern, shifted by its index. For example, face 3
		// has colour 3, magenta, at pixel (0, 0).
		return (iFace + x + y) % 8;
	}

	// Writes iCount faces, face f drawn as ColorOf(f + iShift), and iExtra bytes more.
	private string WriteFaces(int iCount, int iShift, int iExtra)
	{
		// Each face takes 1920 bytes: 80 rows of 24 bytes.
		byte[] data = new byte[iCount * 1920 + iExtra];
		for (int f = 0; f < iCount; f++)
		{
			for (int y = 0; y < 80; y++)
			{
				for (int x = 0; x < 64; x++)
				{
					for (int k = 0; k < 3; k++)
					{
						if ((ColorOf(f + iShift, x, y) >> k & 1) != 0)
						{
							// For x = 10, this sets bit 0x20 of byte 1 in plane k's 8 bytes for
							// that row.
							data[f * 1920 + y * 24 + k * 8 + x / 8] |= (byte)(0x80 >> x % 8);
						}
					}
				}
			}
		}
		string strPath = Path.Combine(strFolder, "KAO.DAT");
		File.WriteAllBytes(strPath, data);
		return strPath;
	}

	private static bool Pump(Func<bool> done)
	{
		// Gives up after ten seconds and returns the last check, so a hang fails the assertion
		// instead of blocking.
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return done();
	}

	private static KaoswapFaceViewer Show(string strPath)
	{
		KaoswapFaceViewer form = new KaoswapFaceViewer(strPath);
		form.Show();
		// 100 boxes make one page.
		Assert.True(Pump(() => Boxes(form).Count == 100));
		return form;
	}

	private static List<PictureBox> Boxes(Form form)
	{
		return form.Controls.OfType<PictureBox>().ToList();
	}

	private static List<string> Labels(Form form)
	{
		return form.Controls.OfType<Label>().Select(lb => lb.Text).ToList();
	}

	private static bool IsFace(Image img, int iFace)
	{
		Bitmap bmp = (Bitmap)img;
		if (bmp == null || bmp.Width != 64 || bmp.Height != 80)
		{
			return false;
		}
		for (int y = 0; y < 80; y++)
		{
			for (int x = 0; x < 64; x++)
			{
				if (bmp.GetPixel(x, y).ToArgb() != colors[ColorOf(iFace, x, y)].ToArgb())
				{
					return false;
				}
			}
		}
		return true;
	}

	private static void Press(Form form, Keys key)
	{
		// The key as the form receives it.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(key) });
	}

	// Answers every message box with the button of that text (or its only one) and notes its text,
	// which Mono's message box keeps in msgbox_text.
	private System.Windows.Forms.Timer Answer(Form form, string strButton)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 20;
		timer.Tick += (s, e) =>
		{
			// Any visible form other than the viewer is taken as a message box.
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToList())
			{
				lstMessages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				List<Button> buttons = box.Controls.OfType<Button>().ToList();
				(buttons.FirstOrDefault(b => b.Text == strButton) ?? buttons.Single()).PerformClick();
			}
		};
		timer.Start();
		return timer;
	}

	[Fact]
	public void StartShowsFirstHundredFacesWithNames()
	{
		// There are only two names, so face 3 shows its number alone. The second name is long
		// enough that its label is cut with an ellipsis.
		File.WriteAllLines("BushouNameList.txt", new[] { "織田信長", "長宗我部元親殿" }, Encoding.Default);
		// 1000 spare bytes are less than one 1920-byte face.
		using (KaoswapFaceViewer form = Show(WriteFaces(150, 0, 1000)))
		{
			List<PictureBox> boxes = Boxes(form);
			foreach (int i in new[] { 0, 1, 2, 57, 99 })
			{
				Assert.True(IsFace(boxes[i].Image, i), "face " + i);
			}
			List<string> labels = Labels(form);
			Assert.Equal("織田信長\n└ 0001 ┘", labels[0]);
			Assert.Equal("長宗我部元…\n└ 0002 ┘", labels[1]);
			Assert.Equal("0003", labels[2]);
			// The bytes after the last whole face make no face.
			Assert.Equal(150, KaoswapFaceViewer.BUSHOU_NUM);
		}
	}

	[Fact]
	public void KeysPageByHundredAndStayWithinBothEnds()
	{
		using (KaoswapFaceViewer form = Show(WriteFaces(200, 0, 0)))
		{
			Func<string> first = () => Labels(form)[0];
			// Left on the first page stays there.
			Press(form, Keys.Left);
			Assert.Equal("0001", first());
			Press(form, Keys.Right);
			Assert.Equal("0101", first());
			// Box 99 of the second page shows face 199, the last face.
			Assert.True(IsFace(Boxes(form)[99].Image, 199));
			Press(form, Keys.PageDown);
			Assert.Equal("0101", first());
			Press(form, Keys.Home);
			Assert.Equal("0001", first());
			Assert.True(IsFace(Boxes(form)[0].Image, 0));
			Press(form, Keys.End);
			Assert.Equal("0101", first());
			Press(form, Keys.Up);
			Assert.Equal("0001", first());
		}
	}

	[Fact]
	public void OExportsEveryFaceAndReportsAFailedSave()
	{
		using (KaoswapFaceViewer form = Show(WriteFaces(120, 0, 0)))
		{
			// A folder of the second file's name makes its save fail.
			Directory.CreateDirectory("kao_3bit\\0002.bmp");
			// Three messages are expected: the question answered Yes, the failure naming 0002.bmp,
			// and completion.
			System.Windows.Forms.Timer timer = Answer(form, "Yes");
			Press(form, Keys.O);
			timer.Stop();
			Assert.Equal(3, lstMessages.Count);
			Assert.Contains("kao_3bit\\0002.bmp", lstMessages[1]);
			Assert.Equal("完了", lstMessages[2]);
			Assert.True(Directory.Exists("kao_3bit"));
			// GetFiles counts only files, so the folder named 0002.bmp is left out: 120 - 1 = 119.
			Assert.Equal(119, Directory.GetFiles(".", "kao_3bit\\*.bmp").Length);
			// File numbers start at 1, so 0120.bmp holds face index 119.
			using (Bitmap bmp = new Bitmap("kao_3bit\\0120.bmp"))
			{
				Assert.True(IsFace(bmp, 119));
			}
		}
	}

	[Fact]
	public void IAsksToStartTheImporterOnlyWhenItIsThere()
	{
		string strPath = WriteFaces(1, 0, 0);
		using (KaoswapFaceViewer form = Show(strPath))
		{
			System.Windows.Forms.Timer timer = Answer(form, "No");
			Press(form, Keys.I);
			Assert.Empty(lstMessages);
			// An empty file of that name is enough to bring up the question. Answering No keeps
			// the importer from starting.
			File.WriteAllText("KaoswapFaceImporter.exe", "");
			Press(form, Keys.I);
			timer.Stop();
			Assert.Contains(strPath, Assert.Single(lstMessages));
		}
	}

	[Fact]
	public void ChangedFileIsReloadedOnThePage()
	{
		using (KaoswapFaceViewer form = Show(WriteFaces(100, 0, 0)))
		{
			// Rewrites the same path with every face shifted by 3. The form picks this up with no
			// key pressed.
			WriteFaces(100, 3, 0);
			// Box 99 then matches pattern 99 + 3 = 102.
			Assert.True(Pump(() => IsFace(Boxes(form)[0].Image, 3) && IsFace(Boxes(form)[99].Image, 102)));
		}
	}
}
