/*
 * Static WinForms helpers for the client: showing error, warning and OK/Cancel message boxes,
 * marshalling work onto the UI thread, opening per-session forms, timing code blocks for tracing,
 * suspending redraw and waiting while messages keep pumping. The main shared state is the
 * SynchronizationContext that Install captures in _synCtx on the thread that calls it.
 * ExecuteOnUiThread, SendToUiThread, ShowForm<T> and ShowEx rely on that context. Until it is
 * captured, the first two run callbacks inline. Errors take the path ShowEx(Exception) →
 * GetExceptionMessage → ShowEx(window, string) → a hop to the owner's thread → ShowError → Show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using SelveNor.WCF;
using SelveNor.WinUI;

namespace SelveNor
{
	public static class FormUtils
	{
		public static void FixDpi(ContainerControl control)
		{
			WindowsFormUtilities.FixDpi(control);
		}

		public static void ShowEx(Exception ex)
		{
			ShowEx(null, ex);
		}

		/// <summary>
		/// Retries because the clipboard can be held by another process, which throws
		/// ExternalException. Attempts i = 0 to 5 pump messages and try again. The seventh failure
		/// (i = 6) reports the message and gives up, so there are at most seven attempts.
		/// </summary>
		public static void SetClipboardText(string text)
		{
			for (var i = 0; ; i++)
			{
				try
				{
					Clipboard.SetText(text);
					break;
				}
				catch (System.Runtime.InteropServices.ExternalException ext)
				{
					if (i > 5)
					{
						ShowEx(ext.Message);
						break;
					}
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Runs the action on the control's thread. If the control has no handle yet, or the caller
		/// is already on its thread, the action runs inline. A disposed control runs nothing.
		/// </summary>
		public static void DispatchAction(this Control control, Action a)
		{
			if (control.IsDisposed) {
				return;
			}
			if(control.IsHandleCreated && control.InvokeRequired)
			{
				try
				{
					// The control can be disposed between this call and the moment the marshalled
					// delegate runs, so disposal is checked again on the UI thread.
					Action x = () => { if (!control.IsDisposed) a(); };
					control.Invoke(x);
				}
				catch(ObjectDisposedException)
				{
				}
			}
			else
			{
				a();
			}
		}

		/// <summary>
		/// Read from the JSON policy string "InstrumentationParameters" by
		/// DataContractJsonSerializer; the serializer is built once per type and shared.
		/// </summary>
		[DataContract]
		struct InstrumentationSettings
		{
			static readonly DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(InstrumentationSettings));
			
			[DataMember]
			public bool Disabled { get; set; }
			
			[DataMember]
			public bool PublishStackTrace { get; set; }
			
			[DataMember]
			public TimeSpan MinimumTrigger { get; set; }				
			
			public static InstrumentationSettings Deserialise(string value)
			{
				using(var ms = new MemoryStream(UTF8Encoding.UTF8.GetBytes(value)))
				{
					return (InstrumentationSettings)ser.ReadObject(ms);
				}
			}
		}

		/// <summary>
		/// Times the span from construction to Dispose and writes a trace line when the span
		/// reaches MinimumTrigger. Callers wrap it in a using block.
		/// </summary>
		sealed class InstrumentationObject : IDisposable
		{
			private readonly InstrumentationSettings _settings;
			private readonly DateTime started = DateTime.UtcNow;

			public InstrumentationObject(InstrumentationSettings settings)
			{
				this._settings = settings;
				// A zero or negative trigger means "trace every call": the entry is written at
				// once with no duration, and Disabled is set so that Dispose writes nothing.
				if (_settings.MinimumTrigger <= TimeSpan.Zero)
				{
					FlushInstrumentation(null);
					_settings.Disabled = true;
				}
			}

			private void FlushInstrumentation(TimeSpan? duration)
			{
				// Skipping two frames drops this method and its direct caller (the constructor or
				// Dispose), so frame 0 names the code one level further out.
				var trc = new StackTrace(2);
				using(var text = new StringWriter(CultureInfo.InvariantCulture))
				{
					var method = trc.GetFrame(0).GetMethod();
					text.Write("{0}:{1}", method.DeclaringType.FullName, method.Name);
					if (duration != null)
						text.Write(" {0:0000}s", duration.Value.TotalSeconds);
					if(_settings.PublishStackTrace)
					{
						text.Write("Stack trace:");
						text.WriteLine(trc.ToString());
					}
					Trace.WriteLine(text.ToString());
				}
			}

			public void Dispose()
			{				
				if (!_settings.Disabled)
				{
					var delta = DateTime.UtcNow.Subtract(started);
					if (delta >= _settings.MinimumTrigger)
					{
						FlushInstrumentation(delta);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the policy string is empty or Disabled is true; a using statement
		/// accepts null, so callers need no check.
		/// </summary>
		public static IDisposable GetInstrumentation()
		{
			return GetInstrumentation(WindowsClassFactory.Instance.SettingsProvider.CurrentSettings);
		}


		
		public static IDisposable GetInstrumentation(this SharedSettings settings)
		{
			var parameters = settings.GetStringPolicySetting("InstrumentationParameters");
			if (!string.IsNullOrEmpty(parameters))
			{
				var res = InstrumentationSettings.Deserialise(parameters);
				if (!res.Disabled)
				{
					return new InstrumentationObject(res);
				}
			}
			return null;
		}

		internal static ControlLocalizationHelper Localize(Control control)
		{
			return WindowsFormUtilities.Localize(control, typeof(SelveNor.Properties.Resources));
		}
		
		[Obsolete("Replace with call to localization", true)]
		public static void ApplyBranding(Control control)
		{
			ApplyBrandingRecursive(control, MigrationUtils.Instance.CurrentSettings);
		}

		/// <summary>
		/// A failure while branding one control's text is ignored, and the walk still continues
		/// into its children.
		/// </summary>
		private static void ApplyBrandingRecursive(Control c, SharedSettings settings)
		{
			try
			{
				c.Text = settings.ApplyBranding(c.Text);
			}
			catch
			{
			}
			foreach (Control childControl in c.Controls)
			{
				ApplyBrandingRecursive(childControl, settings);
			}
		}

		public static IWaitDialog CreateWaitDialog()
		{
			return new WaitFormDialog();
		}

		public static IShowUrlDialog CreateShowUrlDialog()
		{
			return new frmShowUrl();
		}

		public static IWin32Window WindowFromHandle(IProgressWindow window)
		{
			if (window == null)
				return null;
			return WindowFromHandle(window.WindowHandle);
		}

		public static IWin32Window WindowFromHandle(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			return new Win32Window() { handle = handle };
		}

		/// <summary>
		/// Polls every 100 ms until the worker stops being busy or the timeout passes.
		/// </summary>
		public static void WaitUntil(System.ComponentModel.BackgroundWorker worker, IWin32Window owner, TimeSpan timeout)
		{
			WaitUntil(timeout, () => !worker.IsBusy, TimeSpan.FromMilliseconds(100));
		}

		public static void WaitUntil(DateTime time)
		{
			WaitUntil(time, null, TimeSpan.Zero);
		}

		public static bool WaitUntil(TimeSpan time, Func<bool> query, TimeSpan queryPeriod)
		{			
			return WaitUntil(DateTime.Now.Add(time), query, queryPeriod);
		}

		/// <summary>
		/// Returns true as soon as query reports true, and false once the deadline passes.
		/// Background threads block in Thread.Sleep. Other threads instead spin on
		/// Application.DoEvents, so that their message loop keeps running.
		/// </summary>
		public static bool WaitUntil(DateTime time, Func<bool> query, TimeSpan queryPeriod)
		{
			if (Thread.CurrentThread.IsBackground)
			{
				var delta = time.Subtract(DateTime.Now);
				Utils.TraceInformation("Before Sleep, threadid " + Thread.CurrentThread.ManagedThreadId.ToString() + ", wait for " + delta.ToString());
				while (delta > TimeSpan.Zero)
				{
					// Sleeps in slices no longer than queryPeriod and checks query after each
					// slice. For example, a 1 s wait with a 300 ms period sleeps 300, 300, 300 and
					// 100 ms, checking four times. With a zero period it sleeps the whole span and
					// checks once.
					var toPause = delta;
					if (queryPeriod > TimeSpan.Zero && queryPeriod < toPause)
						toPause = queryPeriod;
					Thread.Sleep(toPause);
					if (query != null && query())
						return true;
					delta = delta.Subtract(toPause);
				}
				Utils.TraceInformation("After Sleep");
			}
			else
			{
				var sw = new Stopwatch();
				sw.Start();
				while (DateTime.Now < time)
				{
					Utils.TraceInformation("Before DoEvents, threadid " + Thread.CurrentThread.ManagedThreadId.ToString());
					Application.DoEvents();
					Utils.TraceInformation("After DoEvents");
					// On this path query is checked only when queryPeriod is positive, at most
					// once per period measured by the stopwatch; with a zero period it just pumps
					// until the deadline.
					if (queryPeriod > TimeSpan.Zero && sw.Elapsed >= queryPeriod)
					{
						if (query != null && query())
							return true;
						sw.Restart();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The same handler object serves as both the window handler and the upload-state handler.
		/// If the initializer or skin creation throws, the handler is disposed before the exception
		/// propagates.
		/// </summary>
		internal static KeyValuePair<IProgressWindowHandler, IUploadStateHandler> CreateProgressWindowHandler(ProgressControl parent, Action<IProgressWindowHandler> initializer)
		{
			ProgressControlHandler handler = null;
			try
			{
				handler = new ProgressControlHandler();
				if (initializer != null)
				{
					initializer(handler);
				}
				handler.CreateSkin(parent);
				return new KeyValuePair<IProgressWindowHandler, IUploadStateHandler>(handler, handler);
			}
			catch
			{
				if (handler != null)
					handler.Dispose();
				throw;
			}
		}

		/// <summary>
		/// _synCtx is the UI context, captured once and never cleared. _installingContext and
		/// _installingThread mark an install in progress. _contextInstallForm is the hidden helper
		/// form that exists only during an install. installContextThread is the first thread to
		/// call Install.
		/// </summary>
		private static SynchronizationContext _synCtx;
		private static bool _installingContext;
		private static FormAutoClose _contextInstallForm;
		private static Thread installContextThread;
		private static Thread _installingThread;

		/// <summary>
		/// Captures the current thread's context while the helper form exists. Once a context is
		/// held, it disposes the helper form and clears the reference. It runs both after an
		/// install and from threads waiting on one.
		/// </summary>
		private static void CompleteInstallContext()
		{
			if (_synCtx == null && _contextInstallForm != null)
			{
				_synCtx = SynchronizationContext.Current;
			}
			if (_synCtx != null && _contextInstallForm != null)
			{
				if (!_contextInstallForm.IsDisposed)
					_contextInstallForm.Dispose();
				_contextInstallForm = null;
			}
		}

		/// <summary>
		/// A zero-size, minimized, off-screen form without a taskbar entry, so creating and showing
		/// it is not visible to the user.
		/// </summary>
		private class FormAutoClose : Form
		{
			protected override void Dispose(bool disposing)
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
				base.Dispose(disposing);
			}

			private System.ComponentModel.IContainer components;

			private System.Windows.Forms.Timer timer;

			public FormAutoClose()
			{
				components = new System.ComponentModel.Container();
				timer = new System.Windows.Forms.Timer(components);
				timer.Enabled = false;
				// The interval comes from the "AutoCloseTimer" policy and defaults to 200 ms.
				// Install also uses it as the time limit for its message-pumping loop.
				timer.Interval = ClassFactory.Instance.SettingsProvider.CurrentSettings.GetIntPolicySetting("AutoCloseTimer").GetValueOrDefault(200);
				timer.Tick += Timer_Tick;
				ShowInTaskbar = false;
				WindowState = FormWindowState.Minimized;
				Size = new Size(0, 0);
				StartPosition = FormStartPosition.Manual;
				Location = new Point(-32000, -32000);
			}

			public void EnableAutoCloseOnTimer()
			{
				timer.Enabled = true;
			}

			public int TimerInterval
			{
				get
				{
					return timer.Interval;
				}
			}

			private void Timer_Tick(object sender, EventArgs e)
			{
				Utils.TraceInformation(string.Format("Context form's Timer event entered on thread {0:0}", Thread.CurrentThread.ManagedThreadId));
				// Closing a modeless form that was shown with Show also disposes it. This ends
				// Install's pump loop through its IsDisposed check.
				Close();
				Utils.TraceInformation(string.Format("Context form's Timer event called API to close the form "));
			}
		}

		#region ContextMessage
		
		private static IFormLogicServices formLogicServices = new FormLogicServices();

		private static InstallUiContextMode? installUiContextMode;
		/// <summary>
		/// Read from policy on first use and cached for the life of the process; an unset policy
		/// gives Default.
		/// </summary>
		private static InstallUiContextMode InstallUiContextMode
		{
			get
			{
				if (!installUiContextMode.HasValue)
				{
					installUiContextMode = MigrationUtils.Instance.CurrentSettings.GetEnumPolicySetting<InstallUiContextMode>("InstallUiContextMode") ?? InstallUiContextMode.Default;
				}
				return installUiContextMode.Value;
			}
		}

		public static void OnPluginInitialize(bool programmaticStart)
		{			
			// Default installs only when a user started the plugin. AlwaysOnInitialize installs on
			// every start. Any other mode installs nothing here.
			switch (InstallUiContextMode)
			{
				case InstallUiContextMode.Default:
					if (!programmaticStart)
					{
						FormUtils.Install();
					}
					break;
				case InstallUiContextMode.AlwaysOnInitialize:
					FormUtils.Install();
					break;
			}
		}

		public static void Install()
		{	
			if (installContextThread == null)
			{
				installContextThread = Thread.CurrentThread;
			}
			if (InstallUiContextMode != InstallUiContextMode.Never)
			{
				// A re-entrant call on the installing thread, made from a DoEvents during an install,
				// returns at once and leaves the rest to the outer install. A call from another
				// thread waits here until the install finishes and clears _installingContext.
				if (_installingContext && object.ReferenceEquals(_installingThread, Thread.CurrentThread))
					return;
				// Another thread is mid-install: keep trying to complete it, pumping messages once
				// a context exists and otherwise yielding for 1 ms.
				while (_installingContext)
				{
					CompleteInstallContext();
					if (_synCtx != null)
					{
						Utils.TraceInformation(string.Format("Waiting for WindowsFormsSynchronizationContext on thread {0:0}", Thread.CurrentThread.ManagedThreadId));
						Application.DoEvents();
					}
					else
					{
						Thread.Sleep(1);
					}
				}
				// Only the first successful caller installs; later calls skip to the registration
				// below.
				if (_synCtx == null)
				{
					_installingContext = true;
					_installingThread = Thread.CurrentThread;
					try
					{
						Utils.TraceInformation(string.Format("Installing WindowsFormsSynchronizationContext on thread {0:0}", Thread.CurrentThread.ManagedThreadId));
						WindowsFormsSynchronizationContext.AutoInstall = true;
						// The using block disposes the helper form even if nothing closed it.
						// Reading Handle forces the native window to be created on this thread.
						using (_contextInstallForm = new FormAutoClose())
						{
							Utils.TraceInformation(string.Format("Context form object created on thread {0:0}", Thread.CurrentThread.ManagedThreadId));
							var handle = _contextInstallForm.Handle;
							Utils.TraceInformation(string.Format("Context form handle {0:X} created on thread {1:0}", handle, Thread.CurrentThread.ManagedThreadId));
							// An unset policy gives the enum's default value. ShowAndClose adds
							// the auto-close timer. HideNeverClose skips showing the form and
							// pumping messages.
							var mode = MigrationUtils.Instance.CurrentSettings.GetEnumPolicySetting<InstallUiFormShow>("InstallUiFormShow").GetValueOrDefault();
							if (mode == InstallUiFormShow.ShowAndClose)
							{
								_contextInstallForm.EnableAutoCloseOnTimer();
							}
							if (mode != InstallUiFormShow.HideNeverClose)
							{
								var sw = new Stopwatch();
								sw.Start();
								_contextInstallForm.Show();
								Utils.TraceInformation(string.Format("Context form Show call completed created on thread {0:0}", Thread.CurrentThread.ManagedThreadId));
								// Pumps until a SynchronizationContext appears on this thread, the
								// form is disposed, or the timer interval elapses, with 100
								// iterations as a hard cap.
								for (var i = 0; i < 100 && !_contextInstallForm.IsDisposed && sw.ElapsedMilliseconds < _contextInstallForm.TimerInterval && SynchronizationContext.Current == null; ++i)
								{
									Application.DoEvents();
								}
							}
						}
						CompleteInstallContext();
						Utils.TraceInformation("WindowsFormsSynchronizationContext is successfully installed");
					}
					finally
					{
						// Cleared in finally, so threads spinning in the wait loop above are
						// released even if the install throws.
						_installingThread = null;
						_installingContext = false;
					}
				}
				
				// Runs on every Install call where the mode is not Never, including calls made
				// after the context is already captured.
				ClassFactory.Instance.Register<IProgressWindowAction, ProgressControlAction>();
			}
		}

		public static void ExecuteOnUiThread(Action callback)
		{
			ExecuteOnUiThread((s) => callback(), null);
		}

		/// <summary>
		/// Runs the callback inline on any non-background thread, and on the first thread that
		/// called Install. Other threads post it to the UI context.
		/// </summary>
		public static void ExecuteOnUiThreadWithDirectOption(SendOrPostCallback callback)
		{
			var thread = Thread.CurrentThread;
			if (!thread.IsBackground || object.ReferenceEquals(thread, installContextThread))
				callback(null);
			else
				ExecuteOnUiThread(callback, null);
		}

		/// <summary>
		/// Post is asynchronous, so this returns before the callback runs. Before a context exists,
		/// the callback runs inline and synchronously.
		/// </summary>
		public static void ExecuteOnUiThread(SendOrPostCallback callback, object state)
		{
			var ctx = _synCtx ?? SynchronizationContext.Current;
			if (ctx == null)
				// not initialized yet
				callback(state);
			else
				ctx.Post(callback, state);
		}

		/// <summary>
		/// Like DispatchAction, but without the handle check and without catching
		/// ObjectDisposedException.
		/// </summary>
		public static void ExecuteOnUiThread(Control c, Action a)
		{
			if(c.IsDisposed) return;
			if (c.InvokeRequired)
			{
				c.Invoke(new Action(() => { if (!c.IsDisposed) a(); }));
			}
			else
			{
				a();
			}
		}

		/// <summary>
		/// The synchronous counterpart of ExecuteOnUiThread: Send blocks until the callback
		/// finishes on the UI thread.
		/// </summary>
		public static void SendToUiThread(SendOrPostCallback callback, object state)
		{
			var ctx = _synCtx ?? SynchronizationContext.Current;
			if (ctx == null)
				// not initialized yet
				callback(state);
			else
				ctx.Send(callback, state);
		}

		public static void SetBottomRightLocation(Form form)
		{
			if (form == null)
				throw new ArgumentNullException("form");
			// For example, a 1920×1040 working area and a 400×300 form give the location (1520,
			// 740).
			var visBounds = Screen.PrimaryScreen.WorkingArea;
			form.Location = new Point(visBounds.Right - form.Width, visBounds.Bottom - form.Height);
		}

		/// <summary>
		/// Reuses an open link form for the same session if one exists. The form is non-modal, so
		/// it stays alive after the action returns.
		/// </summary>
		public static void ShowFileLink(SelveNor.WCF.SessionInfo sessionInfo, FileItem fileItem, Point? adjustOnPosition)
		{
			if (fileItem == null)
				throw new ArgumentNullException("fileItem");			
			var sessionId = sessionInfo.SessionId;			
			ShowForm<frmFileLink>(sessionId, false, (f)=> {
				AdjustPosition(f, adjustOnPosition);
				f.Init(sessionId, fileItem);
				f.Show();
			});
		}

		/// <summary>
		/// Moves the form only when the point and the form are on the same screen and the point
		/// lies outside the form's display rectangle. It then centres the form on the point,
		/// clamped to the working area. For example, point (1900, 100), a 400×300 form and area
		/// 0–1920 × 0–1040 give x = min(1700, 1520) = 1520 and y = max(0, -50) = 0.
		/// </summary>
		static void AdjustPosition(Form form, Point? adjustOnPosition)
		{
			var cp = adjustOnPosition ?? Cursor.Position;
			var cscr = Screen.FromPoint(cp) ?? Screen.PrimaryScreen;
			var fscr = Screen.FromControl(form) ?? cscr;			
			if (cscr.DeviceName == fscr.DeviceName)
			{
				if (!form.DisplayRectangle.Contains(cp))
				{
					var visBound = cscr.WorkingArea;
					var x = Math.Max(visBound.Left, Math.Min(cp.X - form.Width / 2, visBound.Right - form.Width));
					var y = Math.Max(visBound.Top, Math.Min(cp.Y - form.Height / 2, visBound.Bottom - form.Height));
					form.Location = new Point(x, y);
				}
			}
		}

		/// <summary>
		/// Returns true when a form was queued for display; the forms themselves open later, on the
		/// UI thread. Inside an email client, the check-link dialog opens only for an explicit UI
		/// command.
		/// </summary>
		public static bool ShowForm(SelveNor.WCF.SessionInfo sessionInfo, FileItem[] files, bool uiCommand)
		{
			switch (sessionInfo.ShowDialog)
			{
				case DialogAfterUpload.ShowCheckLinkDialog:
					if (uiCommand || !Utils.EnvironmentInfo.IsEmailClient)
					{
						ShowSendFile(sessionInfo, files);
						return true;
					}
					break;
				
				case DialogAfterUpload.ShowUploadComplete:
					foreach (var f in files)
						ShowFileLink(sessionInfo, f, null);
                    return true;				
			}
			return false;
		}

		/// <summary>
		/// All work runs through a post to the captured UI context. An open form of type T whose
		/// Tag holds the same session Guid is shown again instead of creating a new one.
		/// </summary>
		static void ShowForm<T>(Guid sessionId, bool modal, Action<T> a) where T : Form, new()
		{
			_synCtx.Post(o =>
			{
				try
				{
					foreach (var f in Application.OpenForms)
					{
						var fp = f as T;
						if (fp != null && !fp.IsDisposed && (Guid)fp.Tag == sessionId)
						{
							fp.Show();
							return;
						}
					}
				}
				catch
				{
				}
				{
					var f = new T();
					f.Tag = sessionId;
					// Forms without a preset location are centred on the active form's screen, or
					// on the primary screen. For example, a 1920×1040 area at the origin and a
					// 600×400 form give (660, 320).
					if (f.Location.IsEmpty)
					{
						var activeForm = Form.ActiveForm;
						var screen = activeForm == null ? null : Screen.FromControl(activeForm);
						if (screen == null)
							screen = Screen.PrimaryScreen;
						var visBounds = screen.WorkingArea;
						f.Location = new Point(
							visBounds.Left + (visBounds.Width - f.Width)/2,
							visBounds.Top + (visBounds.Height - f.Height) / 2);						
					}
					try
					{
						a(f);
					}
					catch (Exception ex)
					{
                        // The error box is owned by the form only if the form still has a live
                        // handle.
                        ShowError(new ShowErrorArgs { Msg = ex.Message, Wnd = f.IsHandleCreated && !f.IsDisposed ? f : null });
					}
					finally
					{
						// For modal forms the action has already returned from ShowDialog, so the
						// form is disposed here. Non-modal forms stay open.
						if(modal)
							f.Dispose();
					}
				}
			}, null);
		}

		public static void ShowSendFile(SelveNor.WCF.SessionInfo sessionInfo, FileItem[] fileItems)
		{
			ShowForm<frmEditMessage>(sessionInfo.SessionId, true, (f) =>
			{
				f.Init();
				f.EmailSubject = sessionInfo.SessionName;
				f.UpdateFiles(fileItems);
				// Only OK queues the send. A null expiration count is sent as 0.
				if (f.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
                    UploadQueueLogic.Instance.QueueSend(sessionInfo.SessionId, new SendMessageInfo
                    {
                        Subject = f.EmailSubject,
                        HtmlBody = f.EmailHtml,
                        Recipients = new RecipientsInfo {
                            To = f.GetEmailsTo(),
                            Cc = f.GetEmailsCc(),
                            Bcc = f.GetEmailsBcc()
                        }
                    },
					    new UploadOptions()
					    {
                            SecureOptions = f.SecureOptions,
						    ExpiresAt = f.DateExpiration,
						    NotifyRecipientMode = f.NotifyRecipientMode,
						    ExpiresAfterDownloads = f.ExpirationCount ?? 0,						    
						    PrivateMessage = f.PrivateMessage,						    
					    }
                    );					    
				}
			});
		}
		#endregion
		/// <summary>
		/// Sending WM_SETREDRAW with false stops the window from repainting until it is sent again
		/// with true.
		/// </summary>
		const int WM_SETREDRAW = 0x000B;		
		private static void SuspendDrawing(Control parent)
		{
			NativeMethods.SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
		}		

		/// <summary>
		/// Widens MinValue or MaxValue to include the value, so the assignment cannot fall outside
		/// the range; for example, with MaxValue 100, setting 150 first raises MaxValue to 150.
		/// </summary>
		public static void SetValue(Infragistics.Win.UltraWinEditors.UltraNumericEditor control, decimal value)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (value < Convert.ToDecimal(control.MinValue))
				control.MinValue = value;
            if (value > Convert.ToDecimal(control.MaxValue))
                control.MaxValue = value;
            control.Value = value;
        }

		public static void SetValue(NumericUpDown control, decimal value)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (value < control.Minimum)
				control.Minimum = value;
			if (value > control.Maximum)
				control.Maximum = value;
			control.Value = value;
		}

		/// <summary>
		/// Returned boxed as the IDisposable from SuspendRedraw. Disposing it resumes layout (if it
		/// was suspended), then turns drawing back on and refreshes. A control disposed in the
		/// meantime is ignored.
		/// </summary>
		private struct DrawingHelper : IDisposable
		{
			public Control Control;
			public bool WithLayout;
			public void Dispose()
			{
				try
				{
					if (WithLayout)
						Control.ResumeLayout();
					ResumeDrawing(Control);
				}
				catch (ObjectDisposedException)
				{
				}
			}			
		}

		public static IDisposable SuspendRedraw(Control parent)
		{
			return SuspendRedraw(parent, false);
		}

		/// <summary>
		/// The result must be disposed, typically with a using block, or the control never
		/// repaints. Drawing is suspended before layout and resumed after it.
		/// </summary>
		public static IDisposable SuspendRedraw(Control parent, bool withLayout)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");
			var dh = new DrawingHelper() { Control = parent, WithLayout = withLayout };
			SuspendDrawing(parent);
			if (withLayout)
				parent.SuspendLayout();
			return dh;
		}
		private static void ResumeDrawing(Control parent)
		{
			NativeMethods.SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
			parent.Refresh();
		}

		public static void ShowEx(string message)
		{
			ShowEx((IWin32Window)null, message);			
		}

		/// <summary>
		/// A null window falls back to the active form. If an owning form is found, the box is
		/// shown on that form's thread. Otherwise it is posted to the UI context, or shown inline
		/// when no context exists yet.
		/// </summary>
		public static void ShowEx(IWin32Window window, string message)
		{
			if (window == null)
				window = Form.ActiveForm;
			var args = new ShowErrorArgs { Wnd = window, Msg = message };
			var form = window as Form;
			if (form == null)
			{
				var control = window as Control;
				if (control != null)
					form = control.FindForm();
			}
			if (form != null)
			{
				form.DispatchAction(() => ShowError(args));
				return;
			}
			if (_synCtx != null)
			{
				_synCtx.Post(ShowErrorAsync, args);
			}
			else
			{
				ShowError(args);
			}
		}

		/// <summary>
		/// An AggregateException with inner exceptions yields one line per inner exception, built
		/// recursively. ApplicationException and TransparentException keep their message unchanged.
		/// For an HTTP WebException, a 500 maps to a generic message, and any other status uses its
		/// non-empty description. Any other exception has its type name appended, for example "x"
		/// followed by "System.InvalidOperationException" on the next line.
		/// </summary>
		private static string GetExceptionMessage(Exception ex)
		{
			var aggregate = ex as AggregateException;
			if (aggregate != null && aggregate.InnerExceptions.Count > 0)
			{
				var res = new StringBuilder();
				foreach(var inner in aggregate.InnerExceptions)
				{
					res.AppendLine(GetExceptionMessage(inner));
				}
				return res.ToString();
			}
			
			var txt = ex.Message;
			if (!(ex is ApplicationException || ex is TransparentException))
			{
				var webex = ex as WebException;
				if (webex != null)
				{
					var httpResp = webex.Response as System.Net.HttpWebResponse;
					if (httpResp != null)
					{
						if (httpResp.StatusCode == System.Net.HttpStatusCode.InternalServerError)
							txt = Messages.GenericHttpError;
						else if (!string.IsNullOrEmpty(httpResp.StatusDescription))
							txt = httpResp.StatusDescription;
					}
				}
				else
				{
					txt += Environment.NewLine + ex.GetType().FullName;
				}
			}
			return txt;
		}

		/// <summary>
		/// Every exception is traced, but a FaultException stops after tracing and shows the user
		/// nothing.
		/// </summary>
		public static void ShowEx(IWin32Window window, Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");
			Utils.Trace(ex);
			if (ex is System.ServiceModel.FaultException)
				return;
			
			var txt = GetExceptionMessage(ex);
			ShowEx(window, txt);
		}

		private static void ShowErrorAsync(object message)
		{
			ShowError((ShowErrorArgs)message);	
		}

		public static bool ShowOkCancel(IWin32Window window, string message)
		{
			return ShowOkCancel(window, message, false);
		}

		/// <summary>
		/// cancelDefault makes Cancel the default button. The result is true only when OK is
		/// chosen.
		/// </summary>
		public static bool ShowOkCancel(IWin32Window window, string message, bool cancelDefault)
		{
			return MessageBox.Show(window, message, FindCaption(window), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, cancelDefault ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1, 0) == DialogResult.OK;
		}

		/// <summary>
		/// Resolves a control to its form, then uses the caption of a visible open form with the
		/// same handle and non-empty text. It falls back to the application name, including when
		/// the lookup throws.
		/// </summary>
		private static string FindCaption(IWin32Window wnd)
		{
			if (wnd != null)
			{
				try
				{
					var c = wnd as Control;
					if(c != null)
					{
						var form = c.FindForm();
						if(form != null)
						{
							wnd = form;						
						}
					}
					foreach (Form f in Application.OpenForms)
					{
						if (f.Handle == wnd.Handle && f.Visible && !string.IsNullOrEmpty(f.Text))
						{
							return f.Text;
						}
					}
				}
				catch
				{
				}
			}
			return Utils.EnvironmentInfo.AppName;
		}

		private struct ShowErrorArgs
		{
			public IWin32Window Wnd;
			public string Msg;
		}

		private static void ShowError(ShowErrorArgs msg)
		{
			Trace.WriteLine("ShowError:" + msg.Msg);
			Show(msg.Wnd, msg.Msg, MessageBoxIcon.Error);
		}

		public static bool IsShowingMessageBox { get; private set; }
		public static bool IsInMsgBlockingCall { get; set; }

		/// <summary>
		/// Shows nothing once the session is shutting down. While IsInMsgBlockingCall is set, it
		/// pumps messages before showing the box. IsShowingMessageBox is true only while the modal
		/// box is up, and finally resets it even if Show throws.
		/// </summary>
		private static void Show(IWin32Window wnd, string text, MessageBoxIcon icon)
		{
			if (!Utils.IsSessionShutDown)
			{
				var caption = FindCaption(wnd);
				Trace.WriteLine("Show:" + text);
                while (IsInMsgBlockingCall)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                try
                {
                    IsShowingMessageBox = true;
                    if (wnd == null)
                    {
                        MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
                    }
                    else
                    {
                        MessageBox.Show(wnd, text, caption, MessageBoxButtons.OK, icon);
                    }

                }
                finally
                {
                    IsShowingMessageBox = false;
                }
			}
		}

		public static void ShowWarning(IWin32Window window, string message)
		{
			Show(window, message, MessageBoxIcon.Warning);
		}

		public static void ShowWarning(string message)
		{
			ShowWarning(null, message);			
		}

		public static IFormLogicServices FormLogicServices
		{
			get { return formLogicServices; }
		}

		/// <summary>
		/// Error comes before Result in the ?? because RunWorkerCompletedEventArgs.Result throws
		/// when Error is set. A Result that is itself an Exception also counts as a failure. On
		/// failure a fresh T is returned, with the exception attached if T implements
		/// IHasException.
		/// </summary>
		public static T SafeResult<T>(this RunWorkerCompletedEventArgs e) where T : new()
		{
            var ex = e.Error ?? e.Result as Exception;
			var res = ex == null ? (T)e.Result : new T();
			if (ex != null)
			{
				var hasException = res as IHasException;
				if (hasException != null)
					hasException.Exception = ex;
			}
			return res;
		}
	}
}
