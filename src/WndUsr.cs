/*
 * Shows one user-defined panel window stored in the Doc as an MDI child form, lays out its
 * buttons, faders, shuttles, meters and labels, and turns user input on them into data writes for
 * the window's current target. OnLoad sizes the form from the stored window rectangle, creates the
 * control objects and calls ModCtlLoad, which places them and then calls ModCtlDatUpdate to
 * refresh their text and state from Doc data. The controls call back into BtnSignal, FaderSignal
 * and ShuttleSignal, which write through the Doc and usually ask the parent frame to refresh every
 * window. The four-entry nTarget list is the shared state that decides which device, IO, channel
 * and aux the generic controls address. In setup mode the form also offers a context menu,
 * rubber-band selection of buttons, clipboard copy and paste of controls, and writes position and
 * size changes back to the Doc.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace XConsole
{
	public class WndUsr : System.Windows.Forms.Form
	{
		Sys				sys = new Sys();
		DatInfo			datInfo = new DatInfo();
		CtlInfo			ctlInfo = new CtlInfo();
		/// <summary>
		/// Fixed pools of 150 slots per control type. OnLoad and ModCtlNew fill the slots, and the
		/// matching nBtnCount to nLabelCount fields, which ModCtlLoad resets and recounts, say how
		/// many leading slots are currently placed on the form.
		/// </summary>
		public ModBtn[] modBtn = new ModBtn[150];
		public ModFader[] modFader = new ModFader[150];
		public ModShuttle[] modShuttle = new ModShuttle[150];
		public ModMeter[] modMeter = new ModMeter[150];
		public ModLabel[] modLabel = new ModLabel[150];
		Doc doc;
		public WndFrame parent;
		public int nWndID;
		int nTopHeight;		// 窗体顶部高度
		int nBorder;		// 窗体边界宽度
		public String strName;
		public Color colorTop;
		public Color colorBottom;
		public ContextMenu contextMenu = new ContextMenu();
		/// <summary>
		/// Twenty items are always created and wired in the constructor, but only the first
		/// sys.strWndUsrMenu.Length of them are added to contextMenu. Clicking item n runs
		/// menuItemn_Click.
		/// </summary>
		public MenuItem[] menuItem = new MenuItem[20];
		public int nBtnCount;
		public int nFaderCount;
		public int nShuttleCount;
		public int nMeterCount;
		public int nLabelCount;
		public int nFrameCount;

		/// <summary>
		/// Set when OnLoad runs. OnResize checks it, so resizes that happen before loading do not
		/// overwrite the stored window rectangle.
		/// </summary>
		bool bLoad = false;
		/// <summary>
		/// Line end points indexed [channel, aux] and filled by the %V_MIXROUTE branch of
		/// ModCtlDatUpdate. OnPaint draws a line only where both points differ from (0,0), so (0,0)
		/// means no line. Both indexes must stay within 0 to 7.
		/// </summary>
		public Point[,] ptMixStart = new Point[8, 8];
		public Point[,] ptMixEnd = new Point[8, 8];

		/// <summary>
		/// Rubber-band state used only in setup mode. bGroupSelect is true while a left-button drag
		/// is in progress, ptGroupSelect is its anchor corner and rectGroupSelect is the current
		/// rectangle. ptGroupMove is the last mouse point, and MouseMoveSignal uses it as the
		/// origin for moving selected buttons.
		/// </summary>
		bool bGroupSelect = false;
		bool bGroupMove = false;
		Point ptGroupSelect = new Point(0, 0);
		Point ptGroupMove = new Point(0, 0);
		Rectangle rectGroupSelect = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Set by Block when this window's device matches; while true the form shows a wait cursor.
		/// </summary>
		public bool bBlock = false;

		/// <summary>
		/// Target of this window, read as device, IO, channel and aux at indexes 0 to 3 (OnPaint
		/// uses them that way), with -1 meaning generic. TargetPass copies these values into the
		/// generic slots of a control's own target, and ModCtlDatUpdate overwrites index 3 for EQ
		/// and X control windows.
		/// </summary>
		public ArrayList nTarget = new ArrayList();

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Builds the context menu, sets the target to all generic and clears the mix lines before
		/// the Doc is stored. The form becomes an MDI child of the frame, and strName is read from
		/// doc.wnd[nID], so nID must be a valid window index.
		/// </summary>
		public WndUsr(Doc _doc, WndFrame _parent, int nID)
		{
			InitializeComponent();
			int n;
			for (n = 0; n < menuItem.Length; n++)
			{
				menuItem[n] = new MenuItem();
			}
			for (n = 0; n < sys.strWndUsrMenu.Length; n++)
			{
				menuItem[n].Text = sys.strWndUsrMenu[n];
				contextMenu.MenuItems.Add(menuItem[n]);
			}
			for (n = 0; n < 4; n++)
			{
				nTarget.Add(-1);
			}
			for (int l = 0; l < 8; l++)
			{
				for (int m = 0; m < 8; m++)
				{
					ptMixStart[l, m] = new Point(0, 0);
					ptMixEnd[l, m] = new Point(0, 0);
				}
			}
			menuItem[0].Click += new System.EventHandler(this.menuItem0_Click);
			menuItem[1].Click += new System.EventHandler(this.menuItem1_Click);
			menuItem[2].Click += new System.EventHandler(this.menuItem2_Click);
			menuItem[3].Click += new System.EventHandler(this.menuItem3_Click);
			menuItem[4].Click += new System.EventHandler(this.menuItem4_Click);
			menuItem[5].Click += new System.EventHandler(this.menuItem5_Click);
			menuItem[6].Click += new System.EventHandler(this.menuItem6_Click);
			menuItem[7].Click += new System.EventHandler(this.menuItem7_Click);
			menuItem[8].Click += new System.EventHandler(this.menuItem8_Click);
			menuItem[9].Click += new System.EventHandler(this.menuItem9_Click);
			menuItem[10].Click += new System.EventHandler(this.menuItem10_Click);
			menuItem[11].Click += new System.EventHandler(this.menuItem11_Click);
			menuItem[12].Click += new System.EventHandler(this.menuItem12_Click);
			menuItem[13].Click += new System.EventHandler(this.menuItem13_Click);
			menuItem[14].Click += new System.EventHandler(this.menuItem14_Click);
			menuItem[15].Click += new System.EventHandler(this.menuItem15_Click);
			menuItem[16].Click += new System.EventHandler(this.menuItem16_Click);
			menuItem[17].Click += new System.EventHandler(this.menuItem17_Click);
			menuItem[18].Click += new System.EventHandler(this.menuItem18_Click);
			menuItem[19].Click += new System.EventHandler(this.menuItem19_Click);
			parent = _parent;
			MdiParent = _parent;
			nWndID = nID;
			doc = _doc;
			// Double-buffered, opaque user painting: OnPaint fills the whole client area with a
			// gradient itself, so the background is never erased first and redraws do not flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			strName = doc.wnd[nWndID].GetParamStr("Str_Name");
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WndUsr));
			this.SuspendLayout();
			// 
			// WndUsr
			// 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LightGray;
            this.ClientSize = new System.Drawing.Size(294, 275);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WndUsr";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.OnLoad);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.ResumeLayout(false);
		}

		/// <summary>
		/// Fills every negative (generic) entry of nTargetChild with the window's value at the same
		/// index, but only when both lists have the same length. For example, child [-1, 1, -1, -1]
		/// with window target [2, 0, 3, 5] becomes [2, 1, 3, 5]. The list passed in is changed in
		/// place and returned.
		/// </summary>
		public ArrayList TargetPass(ArrayList nTargetChild)
		{
			if (nTargetChild.Count == nTarget.Count)
			{
				for (int n = 0; n < nTarget.Count; n++)
				{
					if ((int)nTargetChild[n] < 0)
					{
						nTargetChild[n] = (int)nTarget[n];
					}
				}
			}
			return nTargetChild;
		}
		/// <summary>
		/// Flattens every child control of this window into one list of the form type, parameters,
		/// type, parameters and puts it on the clipboard under the custom format name. ModCtlPaste
		/// splits the list again at each valid type string.
		/// </summary>
		public void WndCopy()
		{
			int n;
			int m;
			int nCtlID;
			ArrayList str = new ArrayList();

			for (n = 0; n < doc.wnd[nWndID].nChildCtlID.Count; n++)
			{
				nCtlID = (int)doc.wnd[nWndID].nChildCtlID[n];
				str.Add(doc.ctl[nCtlID].strType);
				for (m = 0; m < doc.ctl[nCtlID].strParam.Count; m++)
				{
					str.Add(doc.ctl[nCtlID].strParam[m]);
				}
			}
			DataFormats.Format format = DataFormats.GetFormat("ASP-MG24");
			DataObject data = new DataObject(format.Name, str);
			Clipboard.SetDataObject(data);
		}
		/// <summary>
		/// Closes every frame window, removes this window's entry from the Doc, and then asks the
		/// frame to open the windows again from the updated Doc.
		/// </summary>
		public void WndDelete()
		{
			parent.WndCloseAll();
			doc.WndDelete(nWndID);
			parent.WndShowAll();
		}
		/// <summary>
		/// Does the same clipboard write as WndCopy and ModCtlCopy, for a list that has already
		/// been prepared.
		/// </summary>
		private void ClipboardCopy(ArrayList str)
		{
			DataFormats.Format format = DataFormats.GetFormat("ASP-MG24");
			DataObject data = new DataObject(format.Name, str);
			Clipboard.SetDataObject(data);
		}
		/// <summary>
		/// Acts only when nDev is this window's target device (nTarget[0]). It records the state,
		/// switches the cursor, and forwards the blocked or unblocked state to every placed
		/// control.
		/// </summary>
		public void Block(int nDev, bool bOn)
		{
			int n;

			if (nDev == (int)nTarget[0])
			{
				bBlock = bOn;
				if (bOn)
				{
					Cursor = Cursors.WaitCursor;
				}
				else
				{
					Cursor = Cursors.Arrow;
				}
				for (n = 0; n < nBtnCount; n++)
				{
					// Buttons whose process is %P_UPGRADE are skipped, so they stay clickable
					// while the rest of the window is blocked.
					if (doc.ctl[modBtn[n].nCtlID].GetParamStr("Str_Process") != "%P_UPGRADE")
					{
						modBtn[n].Block(bOn);
					}
				}
				for (n = 0; n < nFaderCount; n++)
				{
					modFader[n].Block(bOn);
				}
				for (n = 0; n < nShuttleCount; n++)
				{
					modShuttle[n].Block(bOn);
				}
				for (n = 0; n < nMeterCount; n++)
				{
					modMeter[n].Block(bOn);
				}
				for (n = 0; n < nLabelCount; n++)
				{
					modLabel[n].Block(bOn);
				}
			}
		}
		/// <summary>
		/// Refreshes each meter from the Doc for its own target, then runs a full ModCtlDatUpdate
		/// only for the window whose Str_ID is "WndMeter".
		/// </summary>
		public void UpdateMeters()
		{
			int n;
			int nTargetDev;
			int nTargetIO;
			int nTargetCh;
			ArrayList nTargetCtl;

			for (n = 0; n < nMeterCount; n++)
			{
				nTargetDev = doc.ctl[modMeter[n].nCtlID].GetParamInt("Int_TargetDev");
				nTargetIO = doc.ctl[modMeter[n].nCtlID].GetParamInt("Int_TargetIO");
				nTargetCh = doc.ctl[modMeter[n].nCtlID].GetParamInt("Int_TargetCh");
				// The meter's target comes from its device, IO and channel parameters with aux
				// fixed at 0. TargetPass then fills any generic parts from this window's target.
				nTargetCtl = TargetPass(doc.SetTarget(nTargetDev, nTargetIO, nTargetCh, 0));
				modMeter[n].SetDat(doc.DatGet(modMeter[n].nCtlID, nTargetCtl));
			}
			if (doc.wnd[nWndID].GetParamStr("Str_ID") == "WndMeter")
			{
				ModCtlDatUpdate();
			}
		}
		/// <summary>
		/// Applies only to window 0. It sets the client height to 28 pixels per device, so
		/// Int_DevMax 8 gives a height of 224 and keeps the current width.
		/// </summary>
		public void ChangeDeviceMax()
		{
			if (nWndID == 0)
			{
				ClientSize = new Size(ClientSize.Width, doc.config.GetParamInt("Int_DevMax") * 28);
			}
		}
		/// <summary>
		/// Copies a single control as its type followed by its parameters. This is the same
		/// per-control layout WndCopy uses, so ModCtlPaste handles both kinds of copy.
		/// </summary>
		public void ModCtlCopy(int nCtlID)
		{
			int m;
			ArrayList str = new ArrayList();
			str.Add(doc.ctl[nCtlID].strType);
			for (m = 0; m < doc.ctl[nCtlID].strParam.Count; m++)
			{
				str.Add(doc.ctl[nCtlID].strParam[m]);
			}
			DataFormats.Format format = DataFormats.GetFormat("ASP-MG24");
			DataObject data = new DataObject(format.Name, str);
			Clipboard.SetDataObject(data);
		}
		/// <summary>
		/// Rebuilds controls from the clipboard list into this window. Any failure inside the loop,
		/// including a clipboard without the custom format (a null list), shows one error box.
		/// </summary>
		public void ModCtlPaste()
		{
			IDataObject data = Clipboard.GetDataObject();
			ArrayList str = (ArrayList)data.GetData("ASP-MG24");
			try
			{
				// a window's copy lists type, settings, type, settings...: each type starts a control
				int nFirst = 0;
				for (int nNext = 1; nNext <= str.Count; nNext++)
				{
					// nNext moves forward until it reaches the next string that ctlInfo accepts as
					// a type, or one past the end. For example, [Button, p1, p2, Fader, q1]
					// creates a Button with p1 and p2 when nNext is 3, then a Fader with q1 when
					// nNext is 5.
					if (nNext < str.Count && !ctlInfo.StrTypeValid((string)str[nNext])) continue;
					if (ModCtlNew((string)str[nFirst]))
					{
						for (int n = 0; n < nNext - nFirst - 1; n++)
						{
							// The parameters are written into the last control the Doc created,
							// which ModCtlNew has just added, in copied order.
							doc.ctl[doc.nCtlCount - 1].strParam[n] = (string)str[nFirst + n + 1];
						}
						// Only when the whole list is one control (the ModCtlCopy case) is the
						// pasted control moved to the window origin. Controls from a whole-window
						// copy keep their positions.
						if (nFirst == 0 && nNext == str.Count) doc.ctl[doc.nCtlCount - 1].SetLocation(new Point(0, 0));
					}
					nFirst = nNext;
				}
				ModCtlLoad();
			}
			catch (Exception)
			{
				MessageBox.Show("Clipboard Paste Error!");
			}
		}
		/// <summary>
		/// Asks the Doc to create a control of the given type in this window. On success it puts a
		/// new view object in the slot given by the Doc's updated per-type count minus one and
		/// relays out the window. It returns false and changes nothing here if the Doc refuses.
		/// </summary>
		public bool ModCtlNew(string strCtlType)
		{
			if (doc.CtlNew(nWndID, strCtlType))
			{
				if (strCtlType == "Button")
				{
					modBtn[doc.wnd[nWndID].nBtnCount - 1] = new ModBtn(doc, this, doc.wnd[nWndID].nBtnCount - 1);
				}
				if (strCtlType == "Fader")
				{
					modFader[doc.wnd[nWndID].nFaderCount - 1] = new ModFader(doc, this, doc.wnd[nWndID].nFaderCount - 1);
				}
				if (strCtlType == "Shuttle")
				{
					modShuttle[doc.wnd[nWndID].nShuttleCount - 1] = new ModShuttle(doc, this, doc.wnd[nWndID].nShuttleCount - 1);
				}
				if (strCtlType == "Meter")
				{
					modMeter[doc.wnd[nWndID].nMeterCount - 1] = new ModMeter(doc, this, doc.wnd[nWndID].nMeterCount - 1);
				}
				if (strCtlType == "Label")
				{
					modLabel[doc.wnd[nWndID].nLabelCount - 1] = new ModLabel(doc, this, doc.wnd[nWndID].nLabelCount - 1);
				}
				ModCtlLoad();
				return true;
			}
			return false;
		}
		public void ModCtlDelete(int nCtlID)
		{
			doc.CtlDelete(nWndID, nCtlID);
			ModCtlLoad();
		}
		/// <summary>
		/// Clears the form and places the pooled view objects again, in the order of the window's
		/// child list in the Doc. Each control gets the next free slot of its type, takes its
		/// rectangle and colors from its parameters, and is brought to front. The slots must
		/// already hold objects, which OnLoad and ModCtlNew provide. Ends with a data refresh.
		/// </summary>
		public void ModCtlLoad()
		{
			int n;
			int nCtlID;
			Point ptLocation = new Point(0, 0);
			Size size = new Size(0, 0);
			// A generic device falls back to device 0, so fader ranges can still be read from the
			// Doc.
			int nDev = (int)nTarget[0];

			if (nDev < 0)
			{
				nDev = 0;
			}
			nBtnCount = 0;
			nFaderCount = 0;
			nShuttleCount = 0;
			nMeterCount = 0;
			nLabelCount = 0;
			// Every child control is removed first, so deleted controls disappear and the
			// survivors are added back in Doc order.
			Controls.Clear();
			for (n = 0; n < doc.wnd[nWndID].nChildCtlID.Count; n++)
			{
				nCtlID = (int)doc.wnd[nWndID].nChildCtlID[n];
				if (doc.ctl[nCtlID].strType == "Button")
				{
					modBtn[nBtnCount].nCtlID = nCtlID;
					ptLocation = doc.ctl[nCtlID].GetParamRect("Rect_Window").Location;
					size = doc.ctl[nCtlID].GetParamRect("Rect_Window").Size;
					modBtn[nBtnCount].Size = size;
					modBtn[nBtnCount].colorBackOff = doc.ctl[nCtlID].GetParamColor("Color_Off");
					modBtn[nBtnCount].colorBackOn = doc.ctl[nCtlID].GetParamColor("Color_On");
					modBtn[nBtnCount].colorTextOff = doc.ctl[nCtlID].GetParamColor("Color_TextOff");
					modBtn[nBtnCount].colorTextOn = doc.ctl[nCtlID].GetParamColor("Color_TextOn");
					// A button with a child window ID is marked as expanding. Buttons are placed
					// at their stored location without the edge clamping used for the other types.
					if (doc.ctl[nCtlID].GetParamStr("Str_ChildID") != "")
					{
						modBtn[nBtnCount].bExpand = true;
					}
					modBtn[nBtnCount].Location = ptLocation;
					Controls.Add(modBtn[nBtnCount]);
					modBtn[nBtnCount].BringToFront();
					nBtnCount++;
				}

				if (doc.ctl[nCtlID].strType == "Fader")
				{
					modFader[nFaderCount].nCtlID = nCtlID;
					ptLocation = doc.ctl[nCtlID].GetParamRect("Rect_Window").Location;
					size = doc.ctl[nCtlID].GetParamRect("Rect_Window").Size;
					modFader[nFaderCount].Size = size;
					modFader[nFaderCount].colorBack = doc.ctl[nCtlID].GetParamColor("Color_Back");
					modFader[nFaderCount].colorSlot = doc.ctl[nCtlID].GetParamColor("Color_Slot");
					modFader[nFaderCount].colorText = doc.ctl[nCtlID].GetParamColor("Color_Text");
					modFader[nFaderCount].bVertical = doc.ctl[nCtlID].GetParamBool("Bool_Vertical");
					// The fader's top value is the module's maximum count minus one, so a module
					// with 256 steps gives faders the range up to 255.
					modFader[nFaderCount].nDatMax = doc.ModDatMax(nDev, doc.ctl[nCtlID].GetParamStr("Str_Module")) - 1;
					modFader[nFaderCount].nDatNull = doc.ModDatDefault(nDev, doc.ctl[nCtlID].GetParamStr("Str_Module"));
					modFader[nFaderCount].nDat = doc.DatGet(nCtlID, nTarget);
					modFader[nFaderCount].SetStr(doc.DatGetStr(nCtlID, nTarget, true));
					// A control that would stick out past the form's right or bottom edge is moved
					// to 0 on that axis only. For example, X 280 with width 30 on a 300-wide form
					// gives X 0 and leaves Y as it is.
					if (ptLocation.X + size.Width > Width)
					{
						ptLocation.X = 0;
					}
					if (ptLocation.Y + size.Height > Height)
					{
						ptLocation.Y = 0;
					}
					modFader[nFaderCount].Location = ptLocation;
					Controls.Add(modFader[nFaderCount]);
					modFader[nFaderCount].BringToFront();
					nFaderCount++;
				}

				if (doc.ctl[nCtlID].strType == "Shuttle")
				{
					modShuttle[nShuttleCount].nCtlID = nCtlID;
					ptLocation = doc.ctl[nCtlID].GetParamRect("Rect_Window").Location;
					size = doc.ctl[nCtlID].GetParamRect("Rect_Window").Size;
					modShuttle[nShuttleCount].Size = size;
					modShuttle[nShuttleCount].colorOff = doc.ctl[nCtlID].GetParamColor("Color_Off");
					modShuttle[nShuttleCount].colorOn = doc.ctl[nCtlID].GetParamColor("Color_On");
					// The shuttle gets one button per entry in its Int_Scale list.
					modShuttle[nShuttleCount].nBtnCount = doc.ctl[nCtlID].GetParamCount("Int_Scale");
					if (ptLocation.X + size.Width > Width)
					{
						ptLocation.X = 0;
					}
					if (ptLocation.Y + size.Height > Height)
					{
						ptLocation.Y = 0;
					}
					modShuttle[nShuttleCount].Location = ptLocation;
					Controls.Add(modShuttle[nShuttleCount]);
					modShuttle[nShuttleCount].BringToFront();
					nShuttleCount++;
				}

				if (doc.ctl[nCtlID].strType == "Meter")
				{
					modMeter[nMeterCount].nCtlID = nCtlID;
					ptLocation = doc.ctl[nCtlID].GetParamRect("Rect_Window").Location;
					size = doc.ctl[nCtlID].GetParamRect("Rect_Window").Size;
					modMeter[nMeterCount].Size = size;
					modMeter[nMeterCount].bVertical = doc.ctl[nCtlID].GetParamBool("Bool_Vertical");
					modMeter[nMeterCount].nLedCount = doc.ctl[nCtlID].GetParamInt("Int_Count");
					if (ptLocation.X + size.Width > Width)
					{
						ptLocation.X = 0;
					}
					if (ptLocation.Y + size.Height > Height)
					{
						ptLocation.Y = 0;
					}
					modMeter[nMeterCount].Location = ptLocation;
					Controls.Add(modMeter[nMeterCount]);
					modMeter[nMeterCount].BringToFront();
					nMeterCount++;
				}

				if (doc.ctl[nCtlID].strType == "Label")
				{
					modLabel[nLabelCount].nCtlID = nCtlID;
					ptLocation = doc.ctl[nCtlID].GetParamRect("Rect_Window").Location;
					size = doc.ctl[nCtlID].GetParamRect("Rect_Window").Size;
					modLabel[nLabelCount].Size = size;
					modLabel[nLabelCount].colorTop = doc.ctl[nCtlID].GetParamColor("Color_Top");
					modLabel[nLabelCount].colorBottom = doc.ctl[nCtlID].GetParamColor("Color_Bottom");
					modLabel[nLabelCount].colorText = doc.ctl[nCtlID].GetParamColor("Color_Text");
					modLabel[nLabelCount].SetName(doc.ctl[nCtlID].GetParamStr("Str_Name"));
					modLabel[nLabelCount].nLength = doc.ctl[nCtlID].GetParamInt("Int_Length");
					if (ptLocation.X + size.Width > Width)
					{
						ptLocation.X = 0;
					}
					if (ptLocation.Y + size.Height > Height)
					{
						ptLocation.Y = 0;
					}
					modLabel[nLabelCount].Location = ptLocation;
					Controls.Add(modLabel[nLabelCount]);
					modLabel[nLabelCount].BringToFront();
					nLabelCount++;
				}
			}
			ModCtlDatUpdate();
		}
		/// <summary>
		/// Syncs the window with the Doc in four passes. Edited labels are written back, index 3 of
		/// the target is set for EQ and X control windows, buttons that select an EQ or X aux are
		/// lit, and every child control's text, state or value is refreshed. The form is repainted
		/// at the end.
		/// </summary>
		public void ModCtlDatUpdate()
		{
			String strName = "", strValue, strDat;
			int n, m, nCtlID, nUsrID, nDat, nMax;
			// This is a copy, so the per-element index writes below do not alter the window's own
			// target.
			ArrayList nTargetCtl = sys.CopyArray(nTarget);

			for (n = 0; n < nLabelCount; n++)
			{
				nCtlID = modLabel[n].nCtlID;
				// The label text typed by the user is stored once and the flag is cleared. Labels
				// of the Int_NCH0 module store the encoded text one character per element, and
				// other labels store the text as a single value.
				if (modLabel[n].bModified)
				{
					modLabel[n].bModified = false;
					modLabel[n].strDat = modLabel[n].textBox.Text;
					strValue = sys.StrEncode(modLabel[n].strDat, modLabel[n].nLength);
					if (doc.ctl[nCtlID].GetParamStr("Str_Module") != datInfo.GetModFromTitle("Int_NCH0"))
					{
						doc.DatSet(nCtlID, nTargetCtl, modLabel[n].strDat);
					}
					else
					{
						for (m = 0; m < strValue.Length; m++)
						{
							nTargetCtl[3] = m;
							// Each element holds a character code minus one, and it is written
							// only when it differs from the stored value. For example, 'A' (65) is
							// stored as 64.
							if (strValue[m] - 1 != doc.DatGet(nCtlID, nTargetCtl))
							{
								doc.DatSet(nCtlID, nTargetCtl, strValue[m] - 1);
							}
						}
					}
				}
			}
			strValue = doc.wnd[nWndID].GetParamStr("Str_ID");
			// The EQ and X control windows follow the aux number last chosen by a %P_TARGETEQAUX
			// or %P_TARGETXAUX button.
			if (strValue == "%WndGraphPEQControls" || strValue == "%WndGraphGEQControls")
			{
				nTarget[3] = doc.nEQCtlNum;
			}
			else if (strValue == "%WndGraphXControls")
			{
				nTarget[3] = doc.nXCtlNum;
			}

			for (n = 0; n < nBtnCount; n++)
			{
				// Lights exactly those selector buttons whose Int_TargetAux equals the aux number
				// currently chosen in the Doc.
				if (doc.ctl[modBtn[n].nCtlID].GetParamStr("Str_Process") == "%P_TARGETEQAUX")
				{
					if (doc.ctl[modBtn[n].nCtlID].GetParamInt("Int_TargetAux") == doc.nEQCtlNum)
					{
						modBtn[n].SetOn(true);
					}
					else
					{
						modBtn[n].SetOn(false);
					}
				}
				if (doc.ctl[modBtn[n].nCtlID].GetParamStr("Str_Process") == "%P_TARGETXAUX")
				{
					if (doc.ctl[modBtn[n].nCtlID].GetParamInt("Int_TargetAux") == doc.nXCtlNum)
					{
						modBtn[n].SetOn(true);
					}
					else
					{
						modBtn[n].SetOn(false);
					}
				}
			}
			// nChildCtlID gives the Doc control and nChildUsrID the index into the per-type view
			// array, at the same position n.
			for (n = 0; n < doc.wnd[nWndID].nChildCtlID.Count; n++)
			{
				nCtlID = (int)doc.wnd[nWndID].nChildCtlID[n];
				nUsrID = (int)doc.wnd[nWndID].nChildUsrID[n];
				nDat = doc.DatGet(nCtlID, nTarget);
				strDat = doc.DatGetStr(nCtlID, nTarget, true);
				strName = doc.ctl[nCtlID].GetParamStr("Str_Name");
				if (doc.ctl[nCtlID].strType == "Button")
				{
					strValue = "";
					if (strName != "")
					{
						// Names starting with '%' are placeholders whose text is computed below.
						// Other non-empty names are shown as they are, and an empty name shows the
						// data string.
						if (sys.SubString(strName, 0, 1) == "%")
						{
							if (strName == "%V_DEVNAME")
							{
								int n1 = doc.ctl[nCtlID].GetParamInt("Int_TargetDev");
								if (n1 >= 0)
								{
									// The device number is shown 1-based, with the trimmed device
									// name appended when there is one, for example "Device 3 -
									// Stage".
									strValue = "Device " + sys.NumToStr(n1 + 1);
									if (sys.StrShrink(doc.strDevName[n1]) != "")
									{
										strValue += " - " + sys.StrShrink(doc.strDevName[n1]);
									}
								}
							}
							// Combines two summaries: the number of non-zero Int_EQL0 entries as
							// "n PEQ", and the crossover type from Int_XRT0 (see %V_XVRNUM),
							// joined with " + ". When both are empty the text is "Bypass".
							if (strName == "%V_PEQXVRNUM")
							{
								strValue = "";
								nTargetCtl = doc.TargetGetCtl(nCtlID, nTarget);
								nMax = 0;
								for (m = 0; m < doc.DatGetCount("Int_EQL0", nTargetCtl); m++)
								{
									nTargetCtl[3] = m;
									if (doc.DatGetUsr("Int_EQL0", nTargetCtl) != 0)
									{
										nMax++;
									}
								}
								if (nMax > 0)
								{
									strValue = sys.NumToStr(nMax) + " PEQ";
								}
								nMax = 0;
								for (m = 0; m < doc.DatGetCount("Int_XRT0", nTargetCtl); m++)
								{
									nTargetCtl[3] = m;
									if (doc.DatGet("Int_XRT0", nTargetCtl) != 0)
									{
										if (m == 0)
										{
											nMax++;
										}
										else
										{
											nMax += 2;
										}
									}
								}
								if (nMax > 0)
								{
									if (strValue != "")
									{
										strValue += " + ";
									}
									if (nMax == 1)
									{
										strValue += "HP";
									}
									else if (nMax == 2)
									{
										strValue += "LP";
									}
									else if (nMax == 3)
									{
										strValue += "BP";
									}
								}
								if (strValue == "")
								{
									strValue = "Bypass";
								}
							}
							if (strName == "%V_PEQNUM")
							{
								nMax = 0;
								for (m = 0; m < doc.DatGetCount(nCtlID, nTarget); m++)
								{
									nTargetCtl[3] = m;
									if (doc.DatGetUsr(nCtlID, nTargetCtl) != 0)
									{
										nMax++;
									}
								}
								if (nMax > 0)
								{
									strValue = sys.NumToStr(nMax) + " PEQ";
								}
								else
								{
									strValue = "Bypass";
								}
							}
							else if (strName == "%V_GEQNUM")
							{
								nMax = 0;
								for (m = 0; m < doc.DatGetCount(nCtlID, nTarget); m++)
								{
									nTargetCtl[3] = m;
									if (doc.DatGetUsr(nCtlID, nTargetCtl) != 0)
									{
										nMax++;
									}
								}
								if (nMax > 0)
								{
									strValue = sys.NumToStr(nMax) + " GEQ";
								}
								else
								{
									strValue = "Bypass";
								}
							}
							else if (strName == "%V_MIXNUM")
							{
								strValue = "";
								for (m = 0; m < doc.DatGetCount(nCtlID, nTarget); m++)
								{
									nTargetCtl[3] = m;
									// Lists the 1-based indexes of every non-zero element without
									// separators, so non-zero elements 0 and 2 give "13", and none
									// give "Off".
									if (doc.DatGet(nCtlID, nTargetCtl) != 0)
									{
										strValue += sys.NumToStr(m + 1);
									}
								}
								if (strValue == "")
								{
									strValue = "Off";
								}
							}
							else if (strName == "%V_MIXROUTE")
							{
								// Only output-side controls take part. Each is paired with a later
								// control in the same window that has the same name, channel and
								// aux, and a line is stored when this control's value is positive;
								// otherwise the line is cleared.
								if (doc.ctl[nCtlID].GetParamInt("Int_TargetIO") == 1)
								{
									int n2 = doc.ctl[nCtlID].GetParamInt("Int_TargetCh");
									int n3 = doc.ctl[nCtlID].GetParamInt("Int_TargetAux");
									for (m = n + 1; m < doc.wnd[nWndID].nChildCtlID.Count; m++)
									{
										int nChildID = (int)doc.wnd[nWndID].nChildCtlID[m];
										if (doc.ctl[nChildID].GetParamStr("Str_Name") == "%V_MIXROUTE" &&
											doc.ctl[nChildID].GetParamInt("Int_TargetIO") == 1 &&
											doc.ctl[nChildID].GetParamInt("Int_TargetCh") == n2 &&
											doc.ctl[nChildID].GetParamInt("Int_TargetAux") == n3
											)
										{
											if (doc.DatGet(nCtlID, nTarget) > 0)
											{
												Rectangle rect1 = doc.ctl[nCtlID].GetParamRect("Rect_Window");
												Rectangle rect2 = doc.ctl[nChildID].GetParamRect("Rect_Window");
												if (rect1.X > rect2.X)
												{
													Rectangle rectTemp = rect1;
													rect1 = rect2;
													rect2 = rectTemp;
												}
												// The line runs from the middle of the right edge of
												// the left rectangle to the middle of the left edge
												// of the right one. For example, (10,20,40,20) and
												// (100,20,40,20) give (50,30) to (100,30).
												ptMixStart[n2, n3] = rect1.Location + new Size(rect1.Width, rect1.Height / 2);
												ptMixEnd[n2, n3] = rect2.Location + new Size(0, rect2.Height / 2);
											}
											else
											{
												ptMixStart[n2, n3] = new Point(0, 0);
												ptMixEnd[n2, n3] = new Point(0, 0);
											}
										}
									}
								}
							}
							else if (strName == "%V_XVRNUM")
							{
								// Element 0 adds 1 and any other non-zero element adds 2. So only
								// element 0 set gives 1 (HP), only element 1 gives 2 (LP), and
								// both give 3 (BP). Zero gives "Bypass", and any other total
								// leaves the text unchanged.
								nMax = 0;
								for (m = 0; m < doc.DatGetCount(nCtlID, nTarget); m++)
								{
									nTargetCtl[3] = m;
									if (doc.DatGet(nCtlID, nTargetCtl) != 0)
									{
										if (m == 0)
										{
											nMax++;
										}
										else
										{
											nMax += 2;
										}
									}
								}
								if (nMax == 0)
								{
									strValue = "Bypass";
								}
								else if (nMax == 1)
								{
									strValue = "HP";
								}
								else if (nMax == 2)
								{
									strValue = "LP";
								}
								else if (nMax == 3)
								{
									strValue = "BP";
								}
							}
						}
						else
						{
							strValue = strName;
						}
					}
					else
					{
						strValue = strDat;
					}
					// Plain data buttons follow their value: on when it is above 0. Buttons with a
					// child window ID keep the state set in BtnSignal.
					if (strDat != "" && doc.ctl[nCtlID].GetParamStr("Str_ChildID") == "")
					{
						nMax = doc.DatGet(nCtlID, nTarget);
						if (nMax > 0)
						{
							modBtn[nUsrID].SetOn(true);
						}
						else
						{
							modBtn[nUsrID].SetOn(false);
						}
					}
					modBtn[nUsrID].SetName(strValue);
				}

				if (doc.ctl[nCtlID].strType == "Fader")
				{
					if (modFader[nUsrID] != null)
					{
						// The fader is updated and redrawn only when the Doc value differs from
						// the one it shows.
						m = modFader[nUsrID].nDat;
						nMax = doc.DatGet(nCtlID, nTarget);
						if (m != nMax)
						{
							modFader[nUsrID].nDat = nMax;
							modFader[nUsrID].SetStr(doc.DatGetStr(nCtlID, nTarget, true));
							modFader[nUsrID].Invalidate();
						}
					}
				}

				if (doc.ctl[nCtlID].strType == "Label")
				{
					if (modLabel[nUsrID] != null)
					{
						strName = doc.ctl[nCtlID].GetParamStr("Str_Name");
						// Delay labels add a distance after the value, using the configured unit.
						// Other units show the data string alone.
						if (sys.SubString(doc.ctl[nCtlID].GetParamStr("Str_Module"), 0, 3) == "DLY")
						{
							double dVcalc;
							int nDelay;
							int nDev;
							// For example, Int_DelayTemp 20 gives sqrt(400.4 * 293.15), about
							// 342.6. A delay of 480 with nDevSampling 0 (divisor 48000) then gives
							// 3.43 m, or 11.24 ft after the metre-to-foot factor.
							dVcalc = Math.Pow(400.4 * (273.15 + doc.config.GetParamInt("Int_DelayTemp")), 0.5);
							nDelay = doc.DatGet(nCtlID, nTarget);
							nDev = (int)nTarget[0];
							strValue = strDat;
							if (nDev >= 0)
							{
								if (doc.config.GetParamStr("Str_DelayUnit") == "m")
								{
									strValue = strDat + " (" + sys.NumToStr(nDelay * dVcalc / (doc.nDevSampling[nDev] * 48000 + 48000), 2) + " m)";
								}
								else if (doc.config.GetParamStr("Str_DelayUnit") == "ft")
								{
									strValue = strDat + " (" + sys.NumToStr(nDelay * dVcalc / (doc.nDevSampling[nDev] * 48000 + 48000) * 100.0 / 2.54 / 12.0, 2) + " ft)";
								}
							}
						}
						else if (sys.SubString(doc.ctl[nCtlID].GetParamStr("Str_Module"), 0, 3) == "EQB")
						{
							double dVcalc;
							// Adds a Q value computed from the raw data. For example, nDat 198
							// gives 2^1 / (2^2 - 1) = 0.667.
							dVcalc = Math.Pow(2, (((double)nDat) + 2.0) / 200.0);
							dVcalc /= (Math.Pow(2, (((double)nDat) + 2.0) / 100.0) - 1.0);
							strValue = strDat + " (Q=" + sys.NumToStr(dVcalc, 3) + ")";
						}
						else if (doc.ctl[nCtlID].GetParamStr("Str_Module") != datInfo.GetModFromTitle("Int_NCH0"))
						{
							strValue = strDat;
						}
						else
						{
							// Rebuilds the text from the elements, adding 1 back to each code
							// stored by the write-back pass above, then decodes it with
							// sys.StrDecode.
							strValue = "";
							for (m = 0; m < doc.DatGetCount(nCtlID, nTarget); m++)
							{
								nTargetCtl[3] = m;
								strValue += (char)(doc.DatGet(nCtlID, nTargetCtl) + 1);
							}
							strValue = sys.StrDecode(strValue);
						}
						if (strValue == "")
						{
							strValue = strName;
						}
						if (strName == "%V_STATUS")
						{
							if ((int)nTarget[0] >= 0)
							{
								strValue = doc.strStatus[(int)nTarget[0]];
							}
						}
						else if (strName == "%V_dBu")
						{
							// Raw values at or below 10 show a floor text. Otherwise 255 is
							// 20.00dBu, each step down is 0.25 dB, and 175 gives 0.00dBu; the dBV
							// form subtracts a further 2.2.
							if (nDat <= 10)
							{
								strValue = "< -41.00dBu";
							}
							else
							{
								strValue = sys.NumToStr(20.0 - (255 - nDat) * 0.25, 2) + "dBu";
							}
						}
						else if (strName == "%V_dBV")
						{
							if (nDat <= 10)
							{
								strValue = "< -43.2dBV";
							}
							else
							{
								strValue = sys.NumToStr(20.0 - (255 - nDat) * 0.25 - 2.2, 2) + "dBV";
							}
						}
						else if (strName != "" && strDat != "")
						{
							strValue = strName + " : " + strValue;
						}
						modLabel[nUsrID].SetName(strValue);
					}
				}
			}
			this.Invalidate();
		}
		/// <summary>
		/// Writes each view control's current location and size back to its Doc control as
		/// Rect_Window, matching views through nChildUsrID.
		/// </summary>
		public void ModCtlSaveWnd()
		{
			int nCtlID, nUsrID;
			for (int n1 = 0; n1 < doc.wnd[nWndID].nChildCtlID.Count; n1++)
			{
				nUsrID = (int)doc.wnd[nWndID].nChildUsrID[n1];
				nCtlID = (int)doc.wnd[nWndID].nChildCtlID[n1];
				if (doc.ctl[nCtlID].strType == "Button")
				{
					doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(modBtn[nUsrID].Location, modBtn[nUsrID].Size));
				}
				else if (doc.ctl[nCtlID].strType == "Fader")
				{
					doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(modFader[nUsrID].Location, modFader[nUsrID].Size));
				}
				else if (doc.ctl[nCtlID].strType == "Shuttle")
				{
					doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(modShuttle[nUsrID].Location, modShuttle[nUsrID].Size));
				}
				else if (doc.ctl[nCtlID].strType == "Meter")
				{
					doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(modMeter[nUsrID].Location, modMeter[nUsrID].Size));
				}
				else if (doc.ctl[nCtlID].strType == "Label")
				{
					doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(modLabel[nUsrID].Location, modLabel[nUsrID].Size));
				}
			}
		}
		/// <summary>
		/// Handles a control's own context menu. nID is the slot in the array for strType, and any
		/// unknown type is treated as a label. Item 0 edits the control in a setup dialog, item 2
		/// copies it, item 3 deletes it, and other items only dispose the dialog.
		/// </summary>
		public void MenuCtlClick(string strType, int nID, int nMenuItem)
		{
			int n;
			int nCtlID;
			Ctl ctl;
			DlgSetupControl dlg = new DlgSetupControl();

			if (strType == "Button")
			{
				nCtlID = modBtn[nID].nCtlID;
			}
			else if (strType == "Fader")
			{
				nCtlID = modFader[nID].nCtlID;
			}
			else if (strType == "Shuttle")
			{
				nCtlID = modShuttle[nID].nCtlID;
			}
			else if (strType == "Meter")
			{
				nCtlID = modMeter[nID].nCtlID;
			}
			else
			{
				nCtlID = modLabel[nID].nCtlID;
			}
			ctl = doc.ctl[nCtlID];
			if (nMenuItem == 0)
			{
				dlg.strType = strType;
				dlg.textBoxWnd.Text = ctl.GetParamRaw("Rect_Window");
				dlg.comboBoxMod.Text = ctl.GetParamStr("Str_Module");
				dlg.comboBoxLink.Items.Add("Generic");
				for (n = 0; n < 32; n++)
				{
					dlg.comboBoxLink.Items.Add("Link" + sys.NumToStr(n + 1) + ": " + doc.strLinkName[n]);
				}
				dlg.comboBoxDev.Items.Add("Generic");
				for (n = 0; n < 32; n++)
				{
					dlg.comboBoxDev.Items.Add("Dev" + sys.NumToStr(n + 1));
				}
				dlg.comboBoxIO.Items.Add("Generic");
				dlg.comboBoxIO.Items.Add("In");
				dlg.comboBoxIO.Items.Add("Out");
				dlg.comboBoxCh.Items.Add("Generic");
				for (n = 0; n < 8; n++)
				{
					dlg.comboBoxCh.Items.Add(sys.NumToStr(n + 1));
				}
				dlg.comboBoxAux.Items.Add("Generic");
				for (n = 0; n < 31; n++)
				{
					dlg.comboBoxAux.Items.Add(sys.NumToStr(n + 1));
				}
				// Each target list starts with "Generic" at index 0, so the stored value is
				// shifted by one. For example, Int_TargetDev -1 selects "Generic" and 2 selects
				// "Dev3", and saving subtracts the 1 again.
				dlg.comboBoxLink.SelectedIndex = ctl.GetParamInt("Int_TargetLink") + 1;
				dlg.comboBoxDev.SelectedIndex = ctl.GetParamInt("Int_TargetDev") + 1;
				dlg.comboBoxIO.SelectedIndex = ctl.GetParamInt("Int_TargetIO") + 1;
				dlg.comboBoxCh.SelectedIndex = ctl.GetParamInt("Int_TargetCh") + 1;
				dlg.comboBoxAux.SelectedIndex = ctl.GetParamInt("Int_TargetAux") + 1;
				for (n = 0; n < doc.nModCount; n++)
				{
					dlg.comboBoxMod.Items.Add(doc.mod[n].GetParamStr("Str_Module"));
				}
				if (strType == "Button")
				{
					dlg.buttonColor1.BackColor = ctl.GetParamColor("Color_Off");
					dlg.buttonColor2.BackColor = ctl.GetParamColor("Color_On");
					dlg.buttonColor3.BackColor = ctl.GetParamColor("Color_TextOff");
					dlg.buttonColor4.BackColor = ctl.GetParamColor("Color_TextOn");
					dlg.textBox1.Text = ctl.GetParamStr("Str_Name");
					dlg.textBox2.Text = ctl.GetParamStr("Str_ChildID");
					dlg.textBox3.Text = ctl.GetParamStr("Str_Process");
				}
				else if (strType == "Fader")
				{
					dlg.buttonColor1.BackColor = ctl.GetParamColor("Color_Back");
					dlg.buttonColor2.BackColor = ctl.GetParamColor("Color_Slot");
					dlg.buttonColor3.BackColor = ctl.GetParamColor("Color_Text");
					dlg.checkBox1.Checked = ctl.GetParamBool("Bool_Vertical");
				}
				else if (strType == "Shuttle")
				{
					dlg.buttonColor1.BackColor = ctl.GetParamColor("Color_Off");
					dlg.buttonColor2.BackColor = ctl.GetParamColor("Color_On");
					dlg.buttonColor3.BackColor = ctl.GetParamColor("Color_Text");
					dlg.textBox1.Text = ctl.GetParamRaw("Int_Scale");
				}
				else if (strType == "Meter")
				{
					dlg.textBox1.Text = ctl.GetParamRaw("Int_Count");
					dlg.checkBox1.Checked = ctl.GetParamBool("Bool_Vertical");
				}
				else if (strType == "Label")
				{
					dlg.buttonColor1.BackColor = ctl.GetParamColor("Color_Top");
					dlg.buttonColor2.BackColor = ctl.GetParamColor("Color_Bottom");
					dlg.buttonColor3.BackColor = ctl.GetParamColor("Color_Text");
					dlg.textBox1.Text = ctl.GetParamStr("Str_Name");
					dlg.textBox2.Text = Convert.ToString(ctl.GetParamInt("Int_Length"));
				}
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					ctl.SetParamStr("Str_Module", dlg.comboBoxMod.Text);
					ctl.SetParamRect("Rect_Window", dlg.textBoxWnd.Text);
					ctl.SetParamInt("Int_TargetLink", dlg.comboBoxLink.SelectedIndex - 1);
					ctl.SetParamInt("Int_TargetDev", dlg.comboBoxDev.SelectedIndex - 1);
					ctl.SetParamInt("Int_TargetIO", dlg.comboBoxIO.SelectedIndex - 1);
					ctl.SetParamInt("Int_TargetCh", dlg.comboBoxCh.SelectedIndex - 1);
					ctl.SetParamInt("Int_TargetAux", dlg.comboBoxAux.SelectedIndex - 1);
					if (strType == "Button")
					{
						ctl.SetParamColor("Color_Off", dlg.buttonColor1.BackColor);
						ctl.SetParamColor("Color_On", dlg.buttonColor2.BackColor);
						ctl.SetParamColor("Color_TextOff", dlg.buttonColor3.BackColor);
						ctl.SetParamColor("Color_TextOn", dlg.buttonColor4.BackColor);
						ctl.SetParamStr("Str_Name", dlg.textBox1.Text);
						ctl.SetParamStr("Str_ChildID", dlg.textBox2.Text);
						ctl.SetParamStr("Str_Process", dlg.textBox3.Text);
					}
					else if (strType == "Fader")
					{
						Size size;
						ctl.SetParamColor("Color_Back", dlg.buttonColor1.BackColor);
						ctl.SetParamColor("Color_Slot", dlg.buttonColor2.BackColor);
						ctl.SetParamColor("Color_Text", dlg.buttonColor3.BackColor);
						// Switching a fader between vertical and horizontal swaps the stored width
						// and height, so a 30x200 fader becomes 200x30.
						if (dlg.checkBox1.Checked != ctl.GetParamBool("Bool_Vertical"))
						{
							ctl.SetParamBool("Bool_Vertical", dlg.checkBox1.Checked);
							size = ctl.GetParamRect("Rect_Window").Size;
							size = new Size(size.Height, size.Width);
							ctl.SetSize(size);
						}
					}
					else if (strType == "Shuttle")
					{
						ctl.SetParamColor("Color_Off", dlg.buttonColor1.BackColor);
						ctl.SetParamColor("Color_On", dlg.buttonColor2.BackColor);
						ctl.SetParamColor("Color_Text", dlg.buttonColor3.BackColor);
						ctl.SetParamRaw("Int_Scale", dlg.textBox1.Text);
					}
					else if (strType == "Meter")
					{
						Size size;
						ctl.SetParamInt("Int_Count", sys.StrToInt32(dlg.textBox1.Text));
						if (dlg.checkBox1.Checked != ctl.GetParamBool("Bool_Vertical"))
						{
							ctl.SetParamBool("Bool_Vertical", dlg.checkBox1.Checked);
							size = ctl.GetParamRect("Rect_Window").Size;
							size = new Size(size.Height, size.Width);
							ctl.SetSize(size);
						}
					}
					else if (strType == "Label")
					{
						ctl.SetParamColor("Color_Top", dlg.buttonColor1.BackColor);
						ctl.SetParamColor("Color_Bottom", dlg.buttonColor2.BackColor);
						ctl.SetParamColor("Color_Text", dlg.buttonColor3.BackColor);
						ctl.SetParamStr("Str_Name", dlg.textBox1.Text);
						ctl.SetParamInt("Int_Length", sys.StrToInt32(dlg.textBox2.Text));
					}
					// The view is rebuilt so the new parameters, size and module range take
					// effect.
					ModCtlLoad();
				}
			}
			else if (nMenuItem == 2)
			{
				ModCtlCopy(nCtlID);
			}
			else if (nMenuItem == 3)
			{
				ModCtlDelete(nCtlID);
			}
			dlg.Dispose();
		}
		/// <summary>
		/// Handles a button click. The button's own target is built from its parameters, with
		/// generic parts filled from the window. The button is then toggled, and it opens or closes
		/// a child window, runs a %P process, or writes its data value. Finally every window is
		/// refreshed and the button is released.
		/// </summary>
		public void BtnSignal(int nID)
		{
			int n, m;
			int nCtlID = modBtn[nID].nCtlID;
			string strName = doc.ctl[nCtlID].GetParamStr("Str_Name");
			string strChildID = doc.ctl[nCtlID].GetParamStr("Str_ChildID");
			string strProcess = doc.ctl[nCtlID].GetParamStr("Str_Process");
			ArrayList nTargetCtl = doc.SetTarget(doc.ctl[nCtlID].GetParamInt("Int_TargetDev"),
				doc.ctl[nCtlID].GetParamInt("Int_TargetIO"),
				doc.ctl[nCtlID].GetParamInt("Int_TargetCh"),
				doc.ctl[nCtlID].GetParamInt("Int_TargetAux"));
			nTargetCtl = TargetPass(nTargetCtl);
			int nTargetDev = (int)nTargetCtl[0];
			int nTargetIO = (int)nTargetCtl[1];
			int nTargetCh = (int)nTargetCtl[2];
			ArrayList nTargetTemp = sys.CopyArray(nTargetCtl);
			// The toggle happens first, so the branches below read the new bOn.
			if (!modBtn[nID].bOn)
			{
				modBtn[nID].SetOn(true);
			}
			else
			{
				modBtn[nID].SetOn(false);
			}
			if (strChildID != "")
			{
				// Buttons that share the same Str_ChildID in any window act as a radio group:
				// every other one with a placed view is switched off before this button's child
				// window is shown or closed.
				for (n = 0; n < doc.nWndCount; n++)
				{
					for (m = 0; m < doc.wnd[n].nChildCtlID.Count; m++)
					{
						if (strChildID == doc.ctl[(int)doc.wnd[n].nChildCtlID[m]].GetParamStr("Str_ChildID") &&
							nID != (int)doc.wnd[n].nChildUsrID[m] &&
							parent.wndUsr[n].modBtn[(int)doc.wnd[n].nChildUsrID[m]] != null
							)
						{
							parent.wndUsr[n].modBtn[(int)doc.wnd[n].nChildUsrID[m]].SetOn(false);
						}
					}
				}
				if (modBtn[nID].bOn)
				{
					// The child window opens with this button's resolved target, so its generic
					// controls address the same device, IO and channel.
					parent.WndShow(strChildID, nTargetCtl);
				}
				else
				{
					parent.WndClose(strChildID);
				}
			}
			else if (strProcess != "")
			{
				if (sys.SubString(strProcess, 0, 2) == "%P")
				{
					if (strProcess == "%P_TARGETEQAUX")
					{
						// Selecting an aux here changes which aux the EQ and X control windows
						// follow; ModCtlDatUpdate applies it to their targets.
						doc.nEQCtlNum = doc.ctl[nCtlID].GetParamInt("Int_TargetAux");
					}
					else if (strProcess == "%P_TARGETXAUX")
					{
						doc.nXCtlNum = doc.ctl[nCtlID].GetParamInt("Int_TargetAux");
					}
					else if (strProcess == "%P_RESET")
					{
						if (MessageBox.Show("Are you sure to reset all data?", "Confirm", MessageBoxButtons.OKCancel) == DialogResult.OK)
						{
							doc.XmlDatOpen(nTargetDev, true, "");
							parent.SendAll(nTargetDev, true);
						}
					}
					else if (strProcess == "%P_FILEOPEN")
					{
						if (doc.XmlDatOpen(nTargetDev, false, ""))
						{
							parent.SendAll(nTargetDev, true);
						}
					}
					else if (strProcess == "%P_FILESAVE")
					{
						doc.XmlDatSave(nTargetDev, "");
					}
					else if (strProcess == "%P_FILEVIEW")
					{
						doc.XmlFileView();
					}
					else if (strProcess == "%P_PROGRECALL")
					{
						if (parent.port[nTargetDev].bConnect)
						{
							DlgSetupProg dlg = new DlgSetupProg(doc, nTargetDev, true);
							if (dlg.ShowDialog() == DialogResult.OK)
							{
								parent.ProgRecall(nTargetDev, dlg.comboBoxNum.SelectedIndex);
							}
						}
						else
						{
							MessageBox.Show("Function not available in Offline Mode", "Messsage");
						}
					}
					else if (strProcess == "%P_PROGSTORE")
					{
						if (parent.port[nTargetDev].bConnect)
						{
							DlgSetupProg dlg = new DlgSetupProg(doc, nTargetDev, false);
							if (dlg.ShowDialog() == DialogResult.OK)
							{
								parent.SendStr("%PN0", dlg.textBoxName.Text, nTargetDev, 12);
								parent.ProgStore(nTargetDev, dlg.comboBoxNum.SelectedIndex);
							}
						}
						else
						{
							MessageBox.Show("Function not available in Offline Mode", "Messsage");
						}
					}
					else if (strProcess == "%P_PROGALL")
					{
						DlgSetupProgAll dlg = new DlgSetupProgAll();
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							if (parent.port[nTargetDev].bConnect)
							{
								if (dlg.bUpload)
								{
									parent.port[nTargetDev].Upload(dlg.strUploadFolder);
								}
								if (dlg.bDownload)
								{
									parent.port[nTargetDev].Download(dlg.strDownloadFileList);
								}
							}
							else
							{
								MessageBox.Show("Function not available in Offline Mode", "Messsage");
							}
						}
					}
					else if (strProcess == "%P_SCHEDULE")
					{
						if (doc.bClockEnable)
						{
							DlgSetupSchedule dlg = new DlgSetupSchedule(doc, this, parent, nTargetDev);
							dlg.ShowDialog();
						}
						else if (MessageBox.Show("Device has no Scheduler Option Card installed.\nDo you want to operate in Demo Mode?", "Error", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							DlgSetupSchedule dlg = new DlgSetupSchedule(doc, this, parent, nTargetDev);
							dlg.ShowDialog();
						}
					}
					else if (strProcess == "%P_PEQRESET")
					{
						for (n = 0; n < doc.DatGetCount("Int_EQT0", nTarget); n++)
						{
							nTargetTemp[3] = n;
							doc.DatSet("Int_EQL0", nTargetTemp, doc.DatDefault(nTargetDev, "Int_EQL0"), true, true);
						}
					}
					else if (strProcess == "%P_GEQRESET")
					{
						for (n = 0; n < doc.DatGetCount("Int_EQL1", nTarget); n++)
						{
							nTargetTemp[3] = n;
							doc.DatSet("Int_EQL1", nTargetTemp, doc.ModDatDefault(nTargetDev, datInfo.GetModFromTitle("Int_EQL1")), true, true);
						}
					}
					else if (strProcess == "%P_DEVICE")
					{
						DlgSetupDevice dlg = new DlgSetupDevice(doc, nTargetDev);
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							parent.SendClear();
							for (n = 0; n < 4; n++)
							{
								// Sends twelve entries under one code: indexes 0 to 3 for the
								// address, 4 to 7 for the gateway and 8 to 11 for the subnet. Then
								// the panel mode and number are sent, and the device name with
								// length 16.
								parent.SendAdd("%EN0", nTargetDev, -1, -1, n, -1, doc.nIPAdr[n]);
							}
							for (n = 0; n < 4; n++)
							{
								parent.SendAdd("%EN0", nTargetDev, -1, -1, n + 4, -1, doc.nIPGateway[n]);
							}
							for (n = 0; n < 4; n++)
							{
								parent.SendAdd("%EN0", nTargetDev, -1, -1, n + 8, -1, doc.nIPSubnet[n]);
							}
							parent.Send(true);
							parent.SendAdd("%XP0", nTargetDev, -1, -1, 0, -1, doc.nPanelMode);
							parent.SendAdd("%XP0", nTargetDev, -1, -1, 1, -1, doc.nPanelNum);
							parent.Send(true);
							parent.SendStr("%ND0", doc.strDevName[nTargetDev], nTargetDev, 16);
							// With Int_CommType 0 the chosen device number and the network ID
							// typed in the dialog are also sent, and the network ID is kept in the
							// Doc.
							if (doc.config.GetParamInt("Int_CommType") == 0)
							{
								parent.Send(true, "%nD0", nTargetDev, -1, -1, -1, -1, dlg.comboBoxDevNum.SelectedIndex);
								doc.nDevNetworkID = sys.StrToInt32(dlg.textBoxNetworkID.Text);
								parent.Send(true, "%nN0", nTargetDev, -1, -1, -1, -1, doc.nDevNetworkID);
							}
						}
					}
					else if (strProcess == "%P_XVRRESET")
					{
						for (n = 0; n < doc.DatGetCount("Int_XRT0", nTarget); n++)
						{
							nTargetTemp[3] = n;
							doc.DatSet("Int_XRT0", nTargetTemp, 0, true, true);
						}
					}
					else if (strProcess == "%P_COMPRESET")
					{
						doc.DatSet("Int_CMT0", nTargetTemp, doc.DatMax(nTargetDev, "Int_CMT0"), true, true);
					}
					else if (strProcess == "%P_ATLASIMPORT")
					{
						Oem oem = new Oem(doc);
						if (oem.AtlasImport(nTargetDev))
						{
							parent.SendAll(nTargetDev, true);
							parent.WndDatUpdateAll();
						}
					}
					else if (strProcess == "%P_UPGRADE")
					{
						if (parent.port[nTargetDev].bConnect)
						{
							if (MessageBox.Show("Make sure to backup all data before upgrading. Are you sure to Continue?", "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes &&
								MessageBox.Show("Do not turn off device while upgrading. Use RS232 when USB cannot perform the Upgrade. Continue?", "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
							{
								OpenFileDialog dlg = new OpenFileDialog();
								dlg.Filter = "Firmware upgrade files (*.img)|*.img";
								if (dlg.ShowDialog() == DialogResult.OK)
								{
									parent.port[nTargetDev].Upgrade(dlg.FileName);
								}
							}
						}
						else
						{
							MessageBox.Show("Function not available in Offline Mode", "Messsage");
						}
					}
					// Process buttons are momentary: whatever the action did, the button is
					// switched off again.
					modBtn[nID].SetOn(false);
				}
			}
			else
			{
				string strModuleName = doc.ctl[nCtlID].GetParamStr("Str_Module");
				if (modBtn[nID].bOn)
				{
					// A plain button writes the module's maximum minus one when on and 0 when off.
					doc.DatSet(nCtlID, nTargetCtl, doc.DatMax(nTargetDev, datInfo.GetTitleFromMod(strModuleName)) - 1);
				}
				else
				{
					doc.DatSet(nCtlID, nTargetCtl, 0);
				}
			}
			parent.WndDatUpdateAll();
			modBtn[nID].Release();
		}
		/// <summary>
		/// Writes the fader's value for the window target and refreshes only this fader's text;
		/// other windows are not refreshed here.
		/// </summary>
		public void FaderSignal(int nID, int nDat)
		{
			int nCtlID = modFader[nID].nCtlID;
			doc.DatSet(nCtlID, nTarget, nDat);
			modFader[nID].SetStr(doc.DatGetStr(nCtlID, nTarget, true));
		}
		/// <summary>
		/// The sign of nBtnOn gives the direction, and its magnitude picks a 1-based entry from
		/// Int_Scale; past the list the step is 1. For example, scale entries {1, 10} and nBtnOn -2
		/// give a step of -10 added to the current value.
		/// </summary>
		public void ShuttleSignal(int nID, int nBtnOn)
		{
			int nStep = 1;
			int nCtlID = modShuttle[nID].nCtlID;
			int nDat;
			nDat = doc.DatGet(nCtlID, nTarget);
			if (Math.Abs(nBtnOn) - 1 < doc.ctl[nCtlID].GetParamCount("Int_Scale"))
			{
				nStep = doc.ctl[nCtlID].GetParamInt("Int_Scale", Math.Abs(nBtnOn) - 1);
			}
			if (nBtnOn < 0)
			{
				nStep *= -1;
			}
			doc.DatSet(nCtlID, nTarget, nDat + nStep);
			parent.WndDatUpdateAll();
		}
		/// <summary>
		/// In setup mode, records where a drag on a control starts, for MouseMoveSignal.
		/// </summary>
		public void MouseDownSignal(Point ptMouse)
		{
			if (doc.bSetup)
			{
				ptGroupMove = ptMouse;
			}
		}
		/// <summary>
		/// In setup mode, moves every selected button by the offset between the given point and
		/// ptGroupMove and saves the new rectangle to the Doc right away.
		/// </summary>
		public void MouseMoveSignal(Point ptMouse)
		{
			if (ptGroupMove != ptMouse && doc.bSetup)
			{
				int n;
				int nCtlID;
				for (n = 0; n < doc.wnd[nWndID].nChildCtlID.Count; n++)
				{
					nCtlID = (int)doc.wnd[nWndID].nChildCtlID[n];
					if (doc.ctl[nCtlID].strType == "Button" && modBtn[(int)doc.wnd[nWndID].nChildUsrID[n]].bSelect)
					{
						modBtn[(int)doc.wnd[nWndID].nChildUsrID[n]].Location += new Size(ptMouse.X, ptMouse.Y) - new Size(ptGroupMove.X, ptGroupMove.Y);
						doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(modBtn[(int)doc.wnd[nWndID].nChildUsrID[n]].Location, modBtn[(int)doc.wnd[nWndID].nChildUsrID[n]].Size));
					}
				}
			}
		}
		/// <summary>
		/// In setup mode, clears selection and move flags and borders on all placed buttons and
		/// repaints.
		/// </summary>
		public void MouseUpSignal()
		{
			if (doc.bSetup)
			{
				for (int n = 0; n < nBtnCount; n++)
				{
					modBtn[n].bSelect = false;
					modBtn[n].bMove = false;
					modBtn[n].BorderStyle = BorderStyle.None;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Paints the gradient background and any mix lines, and builds the title from the window's
		/// Str_Name, replacing %-prefixed tokens with values from the target.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			int n, m, nDev;
			string[] strTemp;
			string strName = doc.wnd[nWndID].GetParamStr("Str_Name");
			sys.FillGradientRectangle(e.Graphics, this.DisplayRectangle, colorTop, colorBottom);
			strTemp = strName.Split('%');
			n = 0;
			strName = "";
			// Every segment after the first split point is checked for IO, Ch, DevName, Dev or Aux
			// at its start and replaced by the value plus the rest of the segment; unmatched
			// segments are kept without their '%'. For example, "%IO%Ch" with IO 0 and channel 2
			// gives "In3".
			while (n < strTemp.Length)
			{
				string strReplace = "";
				if (n > 0 && strTemp[n] != "")
				{
					if (strTemp[n].Length >= 2)
					{
						if (sys.SubString(strTemp[n], 0, 2) == "IO")
						{
							if (sys.GetArrayInt(nTarget, 1) == 0)
							{
								strReplace += "In" + sys.SubString(strTemp[n], 2, -1);
							}
							else if (sys.GetArrayInt(nTarget, 1) == 1)
							{
								strReplace += "Out" + sys.SubString(strTemp[n], 2, -1);
							}
						}
						if (sys.SubString(strTemp[n], 0, 2) == "Ch")
						{
							strReplace += sys.NumToStr(sys.GetArrayInt(nTarget, 2) + 1) + sys.SubString(strTemp[n], 2, -1);
						}
					}
					if (strTemp[n].Length >= 7)
					{
						nDev = sys.GetArrayInt(nTarget, 0);
						if (nDev >= 0)
						{
							if (sys.SubString(strTemp[n], 0, 7) == "DevName")
							{
								strReplace += sys.StrShrink(doc.strDevName[sys.GetArrayInt(nTarget, 0)]);
							}
						}
					}
					if (strTemp[n].Length >= 3 && sys.SubString(strTemp[n], 0, 7) != "DevName")
					{
						if (sys.SubString(strTemp[n], 0, 3) == "Dev")
						{
							strReplace += sys.NumToStr(sys.GetArrayInt(nTarget, 0) + 1) + sys.SubString(strTemp[n], 3, -1);
						}
						if (sys.SubString(strTemp[n], 0, 3) == "Aux")
						{
							strReplace += sys.NumToStr(sys.GetArrayInt(nTarget, 3) + 1) + sys.SubString(strTemp[n], 3, -1);
						}
					}
				}
				if (strReplace != "")
				{
					strName += strReplace;
				}
				else
				{
					strName += strTemp[n];
				}
				n++;
			}
			for (n = 0; n < 8; n++)
			{
				for (m = 0; m < 8; m++)
				{
					if (ptMixStart[n, m] != new Point(0, 0) && ptMixEnd[n, m] != new Point(0, 0))
					{
						using (Pen pen = new Pen(Color.FromArgb(255, 192, 0, 0)))
							e.Graphics.DrawLine(pen, ptMixStart[n, m], ptMixEnd[n, m]);
					}
				}
			}
			// Windows whose Str_ID is "%WndDev" also show the active program or file name and the
			// firmware version, when a device is targeted.
			nDev = (int)nTarget[0];
			if (nDev >= 0)
			{
				if (doc.wnd[nWndID].GetParamStr("Str_ID") == "%WndDev")
				{
					if (doc.bProg[nDev])
					{
						strName += "  -  Program " + sys.NumToStr(doc.nProgNum[nDev] + 1) + "  " + doc.ProgName(nDev);
					}
					else
					{
						strName += "  -  File: " + doc.strFileName[nDev];
					}
					strName += " [Firmware Version " + doc.strDevVer + "]";
				}
			}
			int nSecurity = doc.wnd[nWndID].GetParamInt("Int_Security");
			// A security level above 0 is shown 1-based, so level 1 adds " [L2]". In setup mode
			// the window ID is put in front of the title.
			if (nSecurity > 0)
			{
				strName += " [L" + sys.NumToStr(nSecurity + 1) + "]";
			}
			if (doc.bSetup)
			{
				Text = nWndID + " : " + strName;
			}
			else
			{
				Text = strName;
			}
			if (doc.bSetup && bGroupSelect)
			{
				e.Graphics.DrawRectangle(new Pen(Color.LightGray), rectGroupSelect);
			}
			base.OnPaint(e);
		}

		// 窗体加载代码
		private void OnLoad(object sender, EventArgs e)
		{
			// Loads the window: picks a sizable border in setup mode and a fixed one otherwise,
			// turns the stored client rectangle into an outer form rectangle, creates one view
			// object per control counted in the Doc, and lays them out.
			int n;
			Point ptTopLeft = new Point(0, 0);

			bLoad = true;
			if (doc.bSetup)
			{
				nBorder = SystemInformation.FrameBorderSize.Width;
				FormBorderStyle = FormBorderStyle.Sizable;
			}
			else
			{
				nBorder = SystemInformation.FixedFrameBorderSize.Width;
				FormBorderStyle = FormBorderStyle.FixedDialog;
			}
			nTopHeight = SystemInformation.CaptionHeight;

			// The stored rectangle excludes the frame. For example, (100,80) at 300x200 with
			// border 4 and caption 23 gives location (96,53) and size 308x231; negative
			// coordinates are clamped to 0.
			ptTopLeft = doc.wnd[nWndID].GetParamRect("Rect_Window").Location - new Size(nBorder, nTopHeight + nBorder);
			Size = doc.wnd[nWndID].GetParamRect("Rect_Window").Size + new Size(nBorder * 2, nTopHeight + nBorder * 2);
			if (ptTopLeft.X < 0)
			{
				ptTopLeft.X = 0;
			}
			if (ptTopLeft.Y < 0)
			{
				ptTopLeft.Y = 0;
			}
			Location = ptTopLeft;
			colorTop = doc.wnd[nWndID].GetParamColor("Color_Top");
			colorBottom = doc.wnd[nWndID].GetParamColor("Color_Bottom");
			BackColor = doc.colorBack;
			for (n = 0; n < doc.wnd[nWndID].nBtnCount; n++)
			{
				modBtn[n] = new ModBtn(doc, this, n);
			}
			for (n = 0; n < doc.wnd[nWndID].nFaderCount; n++)
			{
				modFader[n] = new ModFader(doc, this, n);
			}
			for (n = 0; n < doc.wnd[nWndID].nShuttleCount; n++)
			{
				modShuttle[n] = new ModShuttle(doc, this, n);
			}
			for (n = 0; n < doc.wnd[nWndID].nMeterCount; n++)
			{
				modMeter[n] = new ModMeter(doc, this, n);
			}
			for (n = 0; n < doc.wnd[nWndID].nLabelCount; n++)
			{
				modLabel[n] = new ModLabel(doc, this, n);
			}
			ModCtlLoad();
		}

		/// <summary>
		/// Outside setup mode a left click only refreshes data. In setup mode a left click starts a
		/// rubber band, or a group move when one is already in progress, and a right click shows
		/// the window menu.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!doc.bSetup && e.Button == MouseButtons.Left)
			{
				ModCtlDatUpdate();
			}
			else if (doc.bSetup && e.Button == MouseButtons.Left)
			{
				if (bGroupSelect)
				{
					bGroupMove = true;
					ptGroupMove = new Point(e.X, e.Y);
				}
				else
				{
					bGroupSelect = true;
					ptGroupSelect = new Point(e.X, e.Y);
				}
			}
			else if (doc.bSetup && e.Button == MouseButtons.Right)
			{
				contextMenu.Show(this, new Point(e.X, e.Y));
			}
		}
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (doc.bSetup && bGroupSelect)
			{
				// The rectangle is normalized, so dragging up or left from the anchor still gives
				// a positive width and height.
				rectGroupSelect = new Rectangle(Math.Min(e.X, ptGroupSelect.X),
												Math.Min(e.Y, ptGroupSelect.Y),
												Math.Abs(ptGroupSelect.X - e.X),
												Math.Abs(ptGroupSelect.Y - e.Y));
				ptGroupMove.X = e.X;
				ptGroupMove.Y = e.Y;
				if (bGroupSelect)
				{
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Ends the rubber band: each placed button that overlaps the rectangle becomes selected
		/// with a 3D border, and all others are deselected.
		/// </summary>
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (doc.bSetup && e.Button == MouseButtons.Left && bGroupSelect)
			{
				ptGroupMove = new Point(e.X, e.Y);
				bGroupSelect = false;
				for (int n = 0; n < nBtnCount; n++)
				{
					Rectangle rect = new Rectangle(modBtn[n].Location, modBtn[n].Size);
					if (rectGroupSelect.Contains(rect) || rectGroupSelect.IntersectsWith(rect))
					{
						modBtn[n].bSelect = true;
						modBtn[n].BorderStyle = BorderStyle.Fixed3D;
					}
					else
					{
						modBtn[n].bSelect = false;
						modBtn[n].BorderStyle = BorderStyle.None;
					}
				}
				Invalidate();
			}
		}
		/// <summary>
		/// Stores the client origin, which is the outer location plus border and caption, back into
		/// the window rectangle, then tells the frame this window closed.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			Rectangle rect;
			rect = doc.wnd[nWndID].GetParamRect("Rect_Window");
			rect.Location = this.Location + new Size(nBorder, nTopHeight + nBorder);
			doc.wnd[nWndID].SetParamRect("Rect_Window", rect);
			parent.WndClosed(doc.wnd[nWndID].GetParamStr("Str_ID"));
			base.OnClosed(e);
		}
		/// <summary>
		/// In setup mode and after loading, stores the new location and client size, which is the
		/// outer size minus the border and caption.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (bLoad && doc.bSetup)
			{
				doc.wnd[nWndID].SetParamRect("Rect_Window", new Rectangle(Location + new Size(nBorder, nTopHeight + nBorder), Size - new Size(nBorder * 2, nTopHeight + nBorder * 2)));
			}
			base.OnResize(e);
		}
		/// <summary>
		/// Keeps the Doc's window location in step with every move, using the same border and
		/// caption offsets as OnLoad.
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
			doc.wnd[nWndID].SetLocation(Location + new Size(nBorder, nTopHeight + nBorder));
			base.OnMove(e);
		}
		/// <summary>
		/// Context menu handlers act only in setup mode; this one opens the window settings dialog
		/// and repaints for any changes.
		/// </summary>
		private void menuItem0_Click(object sender, System.EventArgs e)	// 窗体设置
		{
			if (doc.bSetup)
			{
				DlgSetupUsrWnd dlg = new DlgSetupUsrWnd(doc, this);
				dlg.ShowDialog();
				Invalidate();
			}
		}
		private void menuItem1_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem2_Click(object sender, System.EventArgs e)	// 新加按钮
		{
			if (doc.bSetup)
			{
				ModCtlNew("Button");
			}
		}
		private void menuItem3_Click(object sender, System.EventArgs e)	// 新加滑块
		{
			if (doc.bSetup)
			{
				ModCtlNew("Fader");
			}
		}
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			if (doc.bSetup)
			{
				ModCtlNew("Shuttle");
			}
		}
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			if (doc.bSetup)
			{
				ModCtlNew("Meter");
			}
		}
		private void menuItem6_Click(object sender, System.EventArgs e)	// 新加标签
		{
			if (doc.bSetup)
			{
				ModCtlNew("Label");
			}
		}
		private void menuItem7_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem8_Click(object sender, System.EventArgs e)	// 粘贴
		{
			if (doc.bSetup)
			{
				ModCtlPaste();
			}
		}
		private void menuItem9_Click(object sender, System.EventArgs e) // 拷贝
		{
			if (doc.bSetup)
			{
				WndCopy();
			}
		}
		/// <summary>
		/// Deletion needs a Yes in the confirmation box as well as setup mode.
		/// </summary>
		private void menuItem10_Click(object sender, System.EventArgs e)	// 删除窗体
		{
			if (doc.bSetup && MessageBox.Show("Are you sure you want to delete this window?", "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				WndDelete();
			}
		}
		private void menuItem11_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem12_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem13_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem14_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem15_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem16_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem17_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem18_Click(object sender, System.EventArgs e)	// 无
		{
		}
		private void menuItem19_Click(object sender, System.EventArgs e)	// 无
		{
		}
	}
}
