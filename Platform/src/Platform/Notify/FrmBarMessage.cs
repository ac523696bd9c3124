/*
 * Keeps one shared, borderless, topmost progress window for the whole program. ShowProcessBar
 * builds it under obj_lock on the thread of the first open form, or on the calling thread if no
 * form is open, and then shows it modally. Later calls update its label and bar through Show on
 * the window's own thread. CloseProcessBar closes the window only for the matching closeId and
 * clears the shared instance, and closing raises CloseProgress.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selnevio.Common.Resources;
using Selnevio.Controls.Ex;

namespace Platform.Notify {
	public class FrmBarMessage : Form {

		public delegate void CloseProgressDelegate();
		public event CloseProgressDelegate CloseProgress;
		private string SVersionTime { get; set; }

		private IniClass iniHelp { get; set; }

		public string CloseId { get; private set; }
		public FrmBarMessage() {
			InitializeComponent();
			label1.Text = "";
			NoBorderFormEx.RegistNoBorderMoving(this);
			this.FormClosed += (s, e) => CloseProgress?.Invoke();
		}
		static FrmBarMessage progesBar;
		/// <summary>
		/// A value of -1 leaves that setting unchanged. The maximum is applied before the value,
		/// and Value is lowered first because ProgressBar rejects a Value above Maximum. For
		/// example, Value 80 with maximum 50 gives Value 50, then Maximum 50.
		/// </summary>
		public void Show(string msg,int value=-1,int maximum=-1) {
			Action act = () => {
				label1.Text = msg;
				if (maximum > -1) {
					if (progressBar1.Value > maximum) {
						progressBar1.Value = maximum;
					}
					progressBar1.Maximum = maximum;
				}
				if (value > -1) {
					if (progressBar1.Maximum < value) {
						progressBar1.Maximum = value;
					}
					progressBar1.Value = value;
				}
				if (!this.Visible) {
					this.Show(Owner);
				}
				TopMost = true;
				this.Focus();
			};
			if (this.InvokeRequired) {
				this.Invoke(act);
			} else {
				act.Invoke();
			}
		}
		private string PackageName = string.Empty;

		static readonly object obj_lock = new object();

		public static void ShowProcessBar(string msg, int value = -1, int maximum = -1,string closeId=null) {
			// Defaults of -1 and -1 become a value of 0 and a maximum of 0.
			if(value < 0) {
				value = 0;
			}
			if (value > maximum) {
				maximum = value;
			}
			if (progesBar == null) {
				Form pForm = null;
				// The null check is repeated under the lock, so only the call that actually
				// created the window returns true and shows it.
				Func<bool> func = () => {
					lock (obj_lock) {
						if (progesBar == null) {
							progesBar = new FrmBarMessage();
							// The window is made here, on the UI thread, so calls before ShowDialog runs are invoked onto it.
							var handle = progesBar.Handle;
							progesBar.CloseId = closeId;
							progesBar.label1.Text = msg;
							progesBar.progressBar1.Maximum = maximum;
							progesBar.progressBar1.Value = value;
							return true;
						}
						return false;
					}
				};

				Action showAct = () => {
					try { progesBar.ShowDialog(pForm); } catch { }
				};

				if (Application.OpenForms?.Count > 0) {
					pForm = Application.OpenForms[0];
					// Invoke builds the window synchronously on that form's UI thread. BeginInvoke
					// then queues the blocking ShowDialog without holding up the caller.
					object ret = pForm.Invoke(func);
					if (ret is bool && (bool)ret) {
						pForm.BeginInvoke(showAct);
					}
				} else {
					if (func.Invoke()) {
						 showAct.Invoke();
					}
				}
			} else {
				// Under the lock, so CloseProcessBar can't close and clear the bar in between.
				lock (obj_lock) {
					if (progesBar?.InvokeRequired ?? false) {
						Action<string, int, int> act = progesBar.Show;
						progesBar.BeginInvoke(act, msg, value, maximum);
					} else {
						progesBar?.Show(msg, value, maximum);
					}
				}
			}
		}
		public static void CloseProcessBar(string closeId = null) {
			lock (obj_lock) {
				if (progesBar != null) {
					// Only a caller passing the same id closes the bar, and null matches null.
					if (progesBar.CloseId == closeId) {
						try {
							if (progesBar.InvokeRequired) {
								progesBar.Invoke((Action)progesBar.Close);
							} else {
								progesBar?.Close();
							}
						} catch {

						}
						// The instance is cleared even if Close threw, so the next ShowProcessBar
						// builds a new window.
						progesBar = null;
 					}
 				}
 			}
		}
		/// <summary>
		/// Runs the action on the window's thread while a bar exists and needs it, otherwise inline
		/// on the caller.
		/// </summary>
		public static void InvokeAct(Action action) {
			if (progesBar?.InvokeRequired ?? false) {
				progesBar.Invoke(action);
			} else {
				action.Invoke();
			}
		}

		private IContainer components = null;
		private ProgressBar progressBar1;
		private Label label1;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmBarMessage));
			this.progressBar1 = new ProgressBar();
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new Point(3, 36);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(441, 33);
			this.progressBar1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(3, 16);
			this.label1.Name = "label1";
			this.label1.Size = new Size(35, 12);
			this.label1.TabIndex = 1;
			this.label1.Text = " tips";
			// 
			// FrmBarMessage
			// 
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(447, 72);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressBar1);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = Pictures.Icon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmUpdate";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "系统升级请稍候.....";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
