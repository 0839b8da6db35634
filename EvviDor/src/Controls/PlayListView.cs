/*
 * Draws a track list by hand. The m_TrackList collection mirrors the base Items collection, and
 * every change goes to both. Each paint renders the visible rows off-screen. A row has a separator
 * line, a gradient bar for the played fraction, a status icon, the name and the duration. The
 * selected row shows play or pause according to the mode passed to SelectTrack. Repository
 * deletions remove tracks from the list, and clicks raise TrackSelected with the matching track.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.GraphicsAPI;
using symenia.Mobile.EvviDor.Misc;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.Properties;
using static symenia.Mobile.EvviDor.Objects.Helpers;

namespace symenia.Mobile.EvviDor.Controls
{
   internal class PlayListView : OwnerDrawnList<Track>
   {
	  /// <summary>
	  /// Size of one frame in the horizontal strip image used for the downloading animation.
	  /// </summary>
	  const int IMAGE_WIDTH = 16;
	  const int IMAGE_HEIGHT = 16;

	  const int Column1Left = 5;
	  /// <summary>
	  /// Reserved left width that the name column subtracts from the row width.
	  /// </summary>
	  const int Column2Left =	25;

	  readonly TrackList m_TrackList = new TrackList();

	  const int FONT_SIZE = 9;
	  /// <summary>
	  /// One counter shared by all rows; it advances once for every downloading row drawn.
	  /// </summary>
	  int m_AnimationFrame = 0;
	  PlayMode m_CurrentPlayMode;

	  public PlayListView()
	  {
		 using (Graphics g = CreateGraphics())
		 {
			using (Font fnt = new Font(Font.Name, FONT_SIZE, FontStyle.Bold))
			{
			   // The row height is 1.1 times the bold font height, but at least the track icon
			   // height plus 2. For example, a text height of 15 gives 16 (16.5 truncated), and a
			   // 16 px icon gives 18, so ItemHeight is 18.
			   var height = (int)((g.MeasureString("A", fnt).Height) * 1.1);
			   ItemHeight = Math.Max(height, Resources.track.Height + 2);
			};
		 };
		 EnableKeyNavigation = false;
		 FeedRepository.TrackDeleted += new FeedCore.CoreHelper.TrackDeletedEvent(OnTrackDeleted);
		 ItemSeparatorColor = Color.Silver;
	  }


	  /// <summary>
	  /// May be raised off the UI thread, so it marshals itself first. The track is removed from
	  /// both collections; the selection is cleared when its own track goes or it now points past
	  /// the end, and moves up one row when a track above it goes.
	  /// </summary>
	  private void OnTrackDeleted(FeedCore.Track i_track)
	  {
		 if (InvokeRequired)
		 {
			TrackUpdatedDelegate d = new TrackUpdatedDelegate(OnTrackDeleted);
			Invoke(d, new object[] {i_track});
			return;
		 };
		 if (m_TrackList.Contains(i_track))
		 {
			int index = m_TrackList.IndexOf(i_track);
			Items.Remove(i_track);
			m_TrackList.Remove(i_track);
			if (index == SelectedIndex || SelectedIndex >= m_TrackList.Count)
			{
			   SelectedIndex = -1;
			}
			else if (index < SelectedIndex)
			{
			   SelectedIndex--;
			};
		 };
		 Refresh();
		 OnResize(null);
	  }

	  public TrackList Tracks
	  {
		 get { return m_TrackList; }
		 // Clear resets the selection and empties both collections before the same tracks are
		 // added to each.
		 set
		 {
			Clear();
			m_TrackList.AddRange(value);
			Items.AddRange(value);
			OnResize(null);
		 }
	  }

	  public void SelectTrack(Track i_track, PlayMode i_mode)
	  {
		 // Stored before selecting, so the repaint that follows picks the play or pause icon.
		 m_CurrentPlayMode = i_mode;
		 int trackIndex = m_TrackList.IndexOf(i_track);
		 if (SelectedIndex != trackIndex)
		 {
			SelectedIndex = trackIndex;
		 };
		 EnsureVisible(SelectedIndex);
	  }

	  protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
	  {
		 Font textboxLabelFont;
		 Bitmap img;

		 using (Graphics g = PrepareOffscreenGraphics())
		 {
			int top = 0;
			// The loop runs from the first scrolled-to index through DrawCount further rows and
			// stops at the last item.
			for (int i = VScrollBar.Value; i <= VScrollBar.Value + DrawCount; i++)
			{
			   Rectangle itemBoundsRect =
				  new Rectangle(0, top, ClientSize.Width - (VScrollBar.Visible ? VScrollBar.Width : 0), ItemHeight);

			   if (i > Items.Count - 1)
			   {
				  break;
			   }

			   var track = Items[i];
			   DrawItemBox(g, ItemSeparatorColor, itemBoundsRect, track.PlayedAsFraction);

			   ImageAttributes imageAttr = new ImageAttributes();
			   // Icon priority is selected row, then downloading, then the track's own icon. The
			   // first two treat red as transparent, and the last treats white as transparent.
			   if (i == SelectedIndex)
			   {
				  if (m_CurrentPlayMode == PlayMode.Play)
				  {
					 img = Resources.play;
				  }
				  else
				  {
					 img = Resources.pause;
				  }
				  imageAttr.SetColorKey(Color.Red, Color.Red);
			   }
			   else
					 if (track.DownloadStatus == FeedCore.Track.DownloadStatuses.Downloading)
			   {
				  img = Resources.downloading;
				  imageAttr.SetColorKey(Color.Red, Color.Red);
			   }
			   else
			   {
				  imageAttr.SetColorKey(Color.White, Color.White);
				  img = Helpers.GetTrackIcon(track);
			   };

			   // Centers the icon vertically and clamps it to 0 when the icon is taller than the
			   // row.
			   int imgTop = ItemHeight / 2 - img.Height / 2;
			   if (imgTop < 0)
			   {
				  imgTop = 0;
			   };

			   Rectangle rc;
			   if (track.DownloadStatus == FeedCore.Track.DownloadStatuses.Downloading)
			   {
				  int frameIndex = 0;
				  m_AnimationFrame++;
				  // The frame count is the strip width divided by 16; a 64 px strip gives frames 0
				  // to 3, and the counter wraps back to 0.
				  int framesCount = img.Width / IMAGE_WIDTH;

				  if (m_AnimationFrame >= framesCount)
				  {
					 m_AnimationFrame = 0;
				  };

				  frameIndex = m_AnimationFrame;

				  rc = new Rectangle(Column1Left, top + imgTop, IMAGE_WIDTH, IMAGE_HEIGHT);
				  g.DrawImage(img, rc, frameIndex * IMAGE_WIDTH, 0, IMAGE_WIDTH, IMAGE_HEIGHT, GraphicsUnit.Pixel, imageAttr);
			   }
			   else
			   {
				  rc = new Rectangle(Column1Left, top + imgTop, img.Width, img.Height);
				  g.DrawImage(img, rc, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, imageAttr);
			   };

			   textboxLabelFont = new Font(Font.Name, FONT_SIZE, FontStyle.Regular);

			   var sz = g.MeasureString(track.TotalTimeAsString, textboxLabelFont);
			   // The name begins 4 px right of the icon. With a row width of 220 and a time width
			   // of 40, its width is 220 − (25 + 43) = 152.
			   Rectangle rcName = new Rectangle(
				  rc.Right + 4,
				  top,
				  itemBoundsRect.Width - (Column2Left + ((int)sz.Width + 3)),
				  ItemHeight);
			   StringFormat drawFormat = new StringFormat();
			   drawFormat.Alignment = StringAlignment.Near;
			   drawFormat.LineAlignment = StringAlignment.Far;
			   using (Brush brush = new SolidBrush(ForeColor))
			   {
				  g.DrawString(track.Name, textboxLabelFont, brush, rcName, drawFormat);
			   }

			   Rectangle rcTime = new Rectangle(rcName.Right + 3, top, (int)(sz.Width), ItemHeight);
			   drawFormat.Alignment = StringAlignment.Far;
			   drawFormat.LineAlignment = StringAlignment.Far;
			   // Tracks with no known length leave the time column blank.
			   if (track.TotalTime > 0)
			   {
				  using (Brush brush = new SolidBrush(ForeColor))
				  {
					 g.DrawString(track.TotalTimeAsString, textboxLabelFont, brush, rcTime, drawFormat);
				  }
			   }
			   textboxLabelFont.Dispose();
			   img.Dispose();
			   top += ItemHeight + 1;
			};
			// The whole off-screen image is copied in one call, which avoids partial redraws.
			e.Graphics.DrawImage(OffScreen, 0, 0);
		 }
		 base.OnPaint(e);
	  }

	  protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
	  {
		 //avoid default drawing of background
	  }

	  #region selection event
	  public event Objects.Helpers.TrackSelectedEvent TrackSelected;
	  protected override void ItemClicked(int i_ItemIndex, int X, int Y, DragHelper.ClickSpeed speed)
	  {
		 // Out-of-range indexes and clicks with no subscriber are ignored.
		 if (i_ItemIndex >=0 && (i_ItemIndex < m_TrackList.Count) && TrackSelected !=null)
		 {
			TrackSelected(m_TrackList[i_ItemIndex]);
		 };
	  }
	  #endregion

	  public void Clear()
	  {
		 SelectedIndex =-1;
		 m_TrackList.Clear();
		 Items.Clear();
	  }

	  #region private

	  /// <summary>
	  /// Draws the bottom separator, then fills the played fraction from the left. A 200 px row at
	  /// 0.25 gets a 50 px gradient from BackColor to 0.75 intensity.
	  /// </summary>
	  void DrawItemBox(Graphics g, Color lineColor, Rectangle rc, float percentPlayed)
	  {
		 using (Pen p = new Pen(lineColor))
		 {
			g.DrawLine(p, rc.Left, rc.Bottom, rc.Right, rc.Bottom);
		 };


		 if (percentPlayed > 0)
		 {
			float width = rc.Width;
			width *= percentPlayed;
			Rectangle rcFill = new Rectangle(rc.Left, rc.Top, (int)Math.Floor(width), rc.Height);
			GradientFill.Fill(g, rcFill, BackColor,
				  BackColor.ChangeColorIntensity(0.75), GradientFill.FillDirection.LeftToRight);
		 }
	  }
	  private delegate void TrackUpdatedDelegate(FeedCore.Track i_track);
	  #endregion
   }
}
