/*
 * Intercepts OLE drag-and-drop on Outlook windows so that dropped files can be passed to the
 * add-in's attachment logic instead of, or before, Outlook's own handling. Window hook targets
 * find child windows by class-name chains and register a drop target on each one.
 * DropTargetPassthrough forwards calls to the window's existing drop target and can take over a
 * drop. DropTarget replaces the window's target and reads the dropped data itself. Both ask an
 * IDropTargetCallback whether files may be processed and hand them on, and DropFileCallbackBase
 * attaches them through an item container. The file also holds ribbon-id bookkeeping and small
 * COM-reference and attachment wrappers.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.ServiceModel;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using AddinExpress.OL;
using AddinExpress.MSO;
using SelveNor.ItemContainers;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Reflection.Emit;
using SelveNor.WinUI.Base;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace SelveNor
{
	/// <summary>
	/// Add-in Express Add-in Module
	/// </summary>
	public sealed partial class AddinModule : AddinExpress.MSO.ADXAddinModule, IFormPresenter, IAddinHost
	{
		private partial class ButtonIdCollection
		{
			/// <summary>
			/// Keyed by ribbon command action; each list groups ids that share one core id.
			/// </summary>
			private readonly Dictionary<RibbonCommandAction, List<EquivalentComponents>> collectedComponents = new Dictionary<RibbonCommandAction, List<EquivalentComponents>>();
			private readonly Dictionary<string, string> cachedPickedIds = new Dictionary<string, string>();

			/// <summary>
			/// Groups a ribbon id with its "_wrapped" variants so that a fresh, unused variant can
			/// be produced on request.
			/// </summary>
			private class EquivalentComponents
			{
				private readonly string _coreId;
				private string currentId;
				private readonly HashSet<string> registeredIds = new HashSet<string>();
				private const string AdxWrappedSuffix = "_wrapped";

				public EquivalentComponents(string id)
				{
					// Every occurrence of the suffix is stripped, so "btnX_wrapped_wrapped" and
					// "btnX" share the core "btnX"; both the core and the given id count as taken.
					_coreId = ExtractRibbonId(id);
					registeredIds.Add(_coreId);
					registeredIds.Add(id);

					// Starts from the core, so the first generated id is one suffix longer than
					// the core.
					currentId = _coreId;
				}

				private static string ExtractRibbonId(string id)
				{
					return id.Replace(AdxWrappedSuffix, "");
				}
				
				/// <summary>
				/// Returns true only when the id reduces to this group's core id; unrelated ids are
				/// neither stored nor rejected with an error.
				/// </summary>
				public bool Register(string id)
				{
					string extractedId = ExtractRibbonId(id);
					bool thisRibbonComponent = extractedId == _coreId;
					if (thisRibbonComponent)
						registeredIds.Add(id);

					return thisRibbonComponent;
				}

				/// <summary>
				/// Appends the suffix until HashSet.Add succeeds, then returns that id. With {btnX,
				/// btnX_wrapped} taken, it tries btnX_wrapped (taken) and returns
				/// btnX_wrapped_wrapped. currentId keeps the result, so the next call continues
				/// from there.
				/// </summary>
				public string GenerateNewId()
				{
					do
					{
						currentId += AdxWrappedSuffix;
					} while (!registeredIds.Add(currentId));
					return currentId;
				}
			}
			
			/// <summary>
			/// Registers a non-blank id, then walks the child controls depth first. Container kinds
			/// (box, button group, drop-down, gallery, menu, split button) recurse into their
			/// Controls, and leaf kinds register only their own id.
			/// </summary>
			public void CollectKnownIds(string id, ADXRibbonControlCollection subControls)
			{
				if(!string.IsNullOrWhiteSpace(id))
					Register(id);
				
				// Leaf controls arrive here with a null collection, so only their own id is
				// registered.
				if (subControls == null)
					return;
				
				// traverse with depth first search
				foreach (var control in subControls.OfType<ADXRibbonCustomControl>())
				{
					var ribbonBox = control.AsRibbonBox;
					if (ribbonBox != null)
					{
						CollectKnownIds(ribbonBox.Id, ribbonBox.Controls);
						continue;
					}

					var ribbonButton = control.AsRibbonButton;
					if (ribbonButton != null)
					{
						CollectKnownIds(ribbonButton.Id);
						continue;
					}

					var ribbonButtonGroup = control.AsRibbonButtonGroup;
					if (ribbonButtonGroup != null)
					{
						CollectKnownIds(ribbonButtonGroup.Id, ribbonButtonGroup.Controls);
						continue;
					}

					var ribbonCheckBox = control.AsRibbonCheckBox;
					if (ribbonCheckBox != null)
					{
						CollectKnownIds(ribbonCheckBox.Id);
						continue;
					}

					var ribbonComboBox = control.AsRibbonComboBox;
					if (ribbonComboBox != null)
					{
						CollectKnownIds(ribbonComboBox.Id);
						continue;
					}

					var ribbonCommand = control.AsRibbonCommand;
					if (ribbonCommand != null)
					{
						CollectKnownIds(ribbonCommand.Id);
						continue;
					}

					var ribbonDialogBoxLauncher = control.AsRibbonDialogBoxLauncher;
					if (ribbonDialogBoxLauncher != null)
					{
						CollectKnownIds(ribbonDialogBoxLauncher.Id);
						continue;
					}

					var ribbonDropDown = control.AsRibbonDropDown;
					if (ribbonDropDown != null)
					{
						CollectKnownIds(ribbonDropDown.Id, ribbonDropDown.Controls);
						continue;
					}

					var ribbonEditBox = control.AsRibbonEditBox;
					if (ribbonEditBox != null)
					{
						CollectKnownIds(ribbonEditBox.Id);
						continue;
					}

					var ribbonGallery = control.AsRibbonGallery;
					if (ribbonGallery != null)
					{
						CollectKnownIds(ribbonGallery.Id, ribbonGallery.Controls);
						continue;
					}

					var ribbonItem = control.AsRibbonItem;
					if (ribbonItem != null)
					{
						CollectKnownIds(ribbonItem.Id);
						continue;
					}

					var ribbonLabel = control.AsRibbonLabel;
					if (ribbonLabel != null)
					{
						CollectKnownIds(ribbonLabel.Id);
						continue;
					}
					
					var ribbonMenu = control.AsRibbonMenu;
					if (ribbonMenu != null)
					{
						CollectKnownIds(ribbonMenu.Id, ribbonMenu.Controls);
						continue;
					}

					var ribbonMenuSeparator = control.AsRibbonMenuSeparator;
					if (ribbonMenuSeparator != null)
					{
						CollectKnownIds(ribbonMenuSeparator.Id);
						continue;
					}

					var ribbonSeparator = control.AsRibbonSeparator;
					if (ribbonSeparator != null)
					{
						CollectKnownIds(ribbonSeparator.Id);
						continue;
					}

					var ribbonSplitButton = control.AsRibbonSplitButton;
					if (ribbonSplitButton != null)
					{
						CollectKnownIds(ribbonSplitButton.Id, ribbonSplitButton.Controls);
						continue;
					}
				}
			}

			/// <summary>
			/// Only the tab's groups are walked; any other top-level tab control is ignored.
			/// </summary>
			public void CollectKnownIds(ADXRibbonTab tab)
			{
				foreach (ADXRibbonCustomControl control in tab.Controls)
				{
					ADXRibbonGroup ribbonGroup = control.AsRibbonGroup;
					if (ribbonGroup != null)
						CollectKnownIds(ribbonGroup.Id, ribbonGroup.Controls);
				}
			}
		}
		
		/// <summary>
		/// Sits in front of a window's existing native drop target. Calls are forwarded to it, and
		/// file drops it would refuse can still be accepted and diverted to the callback. The
		/// wrapped pointer is AddRef'd here and released in Dispose.
		/// </summary>
		private class DropTargetPassthrough : IOleDropTarget, IDisposable
		{
			private IntPtr passthrough;
			private IDropTargetCallback parent;
			private long pointLastDrag;
			private int lastKeyState;
			/// <summary>
			/// Effect reported to OLE when the original target refuses but files can be processed;
			/// zero disables the override.
			/// </summary>
			private int fixOleEnter = 3;
			private int fixOleDragOver = 3;

			public DropTargetPassthrough(IntPtr passthrough, IDropTargetCallback parent)
			{
				this.passthrough = passthrough;
				Marshal.AddRef(passthrough);
				this.parent = parent;
				// COM interface pointer for this object, so it can stand in wherever the original
				// target's pointer was used; it is released in Dispose.
				Pointer = Marshal.GetComInterfaceForObject(this, typeof(IOleDropTarget));
			}

			public IntPtr Pointer { get; private set; }

			/// <summary>
			/// Asks the original target first. Only when it refuses with a zero effect, and the
			/// data holds a non-empty file list that may be processed, is the effect raised to
			/// fixOleEnter. Exceptions are traced and 0 is returned.
			/// </summary>
			public int OleDragEnter(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
			{
				int retval = 0;
				try
				{
					using (DTWrapper dtOriginal = new DTWrapper(passthrough))
					{
						retval = dtOriginal.DropTarget.OleDragEnter(pDataObj, grfKeyState, pt, ref pdwEffect);
						if (pdwEffect == 0)
						{
							bool drop = fixOleEnter != 0 && GetFileList(pDataObj, grfKeyState) != null;
							if (drop)
								pdwEffect = fixOleEnter;
						}
					}
				}
				catch (Exception ex)
				{
					Utils.Trace(ex);
				}
				return retval;
			}

			public int OleDragOver(int grfKeyState, long pt, ref int pdwEffect)
			{
				// Saved so that a drop reporting a zero key state can still be checked against the
				// keys held during the drag.
				lastKeyState = grfKeyState;
				if (pt != pointLastDrag)
				{
					pointLastDrag = pt;
				}
				int retval = 0;
				try
				{
					using (DTWrapper dtOriginal = new DTWrapper(passthrough))
					{
						retval = dtOriginal.DropTarget.OleDragOver(grfKeyState, pt, ref pdwEffect);
						if (pdwEffect == 0)
						{
							// Only the key state and callback are checked here, because DragOver
							// gets no data object.
							bool drop = fixOleDragOver != 0 && CanProcessDrop(grfKeyState);
							if (drop)
							{
								pdwEffect = fixOleDragOver;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Utils.Trace(ex);
				}
				return retval;
			}

			/// <summary>
			/// Forwarded unchanged; an exception is traced and reported as success.
			/// </summary>
			public int OleDragLeave()
			{
				try
				{
					using (DTWrapper dtOriginal = new DTWrapper(passthrough))
					{
						return dtOriginal.DropTarget.OleDragLeave();
					}
				}
				catch (Exception ex)
				{
					Utils.Trace(ex);
					return 0;
				}
			}

			private bool CanProcessDrop(int grfKeyState)
			{
				if (parent.CanProcessDropFiles)
				{
					// A zero key state falls back to the last state seen in OleDragOver before
					// IsValidDropIntercept decides.
					int enforcedKeyState = (grfKeyState == 0) ? lastKeyState : grfKeyState;
					return IsValidDropIntercept(enforcedKeyState);
				}
				return false;
			}

			/// <summary>
			/// Returns null when the drop may not be processed, the data has no file drop list, or
			/// the list is empty; otherwise returns the paths as an array.
			/// </summary>
			private string[] GetFileList(object pDataObj, int grfKeyState)
			{
				if (CanProcessDrop(grfKeyState))
				{
					var data = new DataObject(pDataObj);
					if (data.ContainsFileDropList())
					{
						var dropList = data.GetFileDropList();
						if (dropList != null && dropList.Count > 0)
						{
							return dropList.OfType<string>().ToArray();
						}
					}
				}

				return null;
			}

			/// <summary>
			/// Files the callback accepts never reach the original target's OleDrop. If the
			/// callback takes no action, or there are no files, the drop is forwarded unchanged.
			/// </summary>
			public int OleDrop(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
			{
				try
				{
					Utils.TraceInformation("OleDrop intercepted");
					var files = GetFileList(pDataObj, grfKeyState);
					if (files != null)
					{
						Utils.TraceInformation("OleDrop intercepted with files: " + string.Join(",", files));
						switch (parent.ProcessDropFiles(files))
						{
							// The original target still saw DragEnter, so it gets DragLeave to end
							// its drag state; a failure there is swallowed and 0 returned.
							case DropTargetProcessActionTaken.Processed:
								try
								{
									using (DTWrapper dtOriginal = new DTWrapper(passthrough))
									{
										return dtOriginal.DropTarget.OleDragLeave();
									}
								}
								catch
								{ }
								return 0;
							// The original target is not called at all, because the container
							// reported that its target window was destroyed.
							case DropTargetProcessActionTaken.ProcessedAndTargetDestroyed:
								return 0;
						}
					}

					using (DTWrapper dtOriginal = new DTWrapper(passthrough))
					{
						return dtOriginal.DropTarget.OleDrop(pDataObj, grfKeyState, pt, ref pdwEffect);
					}
				}
				catch (Exception ex)
				{
					Utils.Trace(ex);
					return 0;
				}
			}

			/// <summary>
			/// Releases both the wrapped target and this object's own interface pointer; zeroing
			/// them makes a second call a no-op.
			/// </summary>
			public void Dispose()
			{
				if (passthrough != IntPtr.Zero)
				{
					Marshal.Release(passthrough);
					passthrough = IntPtr.Zero;
				}

				if (Pointer != IntPtr.Zero)
				{
					Marshal.Release(Pointer);
					Pointer = IntPtr.Zero;
				}
			}

			/// <summary>
			/// Builds a runtime callable wrapper from the raw pointer for a single call and
			/// releases it on Dispose, so no managed reference to the original target outlives the
			/// call.
			/// </summary>
			private class DTWrapper : IDisposable
			{
				private IOleDropTarget dropTarget;

				public DTWrapper(IntPtr pDropTarget)
				{
					this.dropTarget = (IOleDropTarget)Marshal.GetObjectForIUnknown(pDropTarget);
				}

				public IOleDropTarget DropTarget
				{
					get { return dropTarget; }
				}

				public void Dispose()
				{
					if (this.DropTarget != null)
					{
						OutlookProcessingLogic.ReleaseComObject(dropTarget);
						dropTarget = null;
					}
				}
			}
		}

		/// <summary>
		/// Holds a COM pointer as a handle and adds a reference to it on construction; IWin32Window
		/// exposes the pointer through Handle.
		/// </summary>
		private class WindowRefSafeHandle : SafeHandleZeroOrMinusOneIsInvalid, IWin32Window
		{
			public WindowRefSafeHandle(IntPtr handle)
				: base(false)
			{
				SetHandle(handle);
				Marshal.AddRef(handle);
			}

			protected override bool ReleaseHandle()
			{
				if (!IsInvalid)
				{
					Marshal.Release(handle);
					SetHandleAsInvalid();
					return true;
				}
				return false;
			}

			public IntPtr Handle
			{
				get { return handle; }
			}
		}

		/// <summary>
		/// Replacement drop target for one window. It reports Copy on enter and over, passes
		/// dropped files to the callback and keeps a reference to the window's earlier drop target.
		/// InnerDispose revokes the window's drag-drop registration.
		/// </summary>
		internal sealed class DropTarget : IOleDropTarget, IDisposable
		{
			private DragDropEffects lastEffect = DragDropEffects.None;
			private IDataObject dataObject = null;

			private readonly IntPtr ownerHandle;
			private readonly WindowRefSafeHandle originalInterface;
			private readonly IDropTargetCallback dropCallback;

			private int lastKeyState = 0;
			
			public DropTarget(IntPtr handle, IDropTargetCallback dropCallback)
			{
				ownerHandle = handle;
				this.dropCallback = dropCallback;

				// Looks up the drop-target interface pointer stored on the window before this
				// target replaces it; when none is stored, originalInterface stays null.
				IntPtr propHandle = NativeMethods.GetProp(ownerHandle, "OleDropTargetInterface");
				if (propHandle != IntPtr.Zero)
				{
					originalInterface = new WindowRefSafeHandle(propHandle);
					Trace.TraceInformation("caching original DragDrop handler: {0:X}", originalInterface.Handle.ToInt64());
				}
			}

			~DropTarget()
			{
				InnerDispose();
			}

			public void Dispose()
			{
				InnerDispose();
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Runs from both Dispose and the finalizer; the revoke result is always logged,
			/// whatever its value.
			/// </summary>
			private void InnerDispose()
			{
				if (ownerHandle != IntPtr.Zero)
				{
					int hresult = NativeMethods.OleRevokeDragDrop(ownerHandle);
					Utils.TraceError(string.Format(CultureInfo.CurrentCulture, "OleRevokeDragDrop on {0:X} returned {1:X}", (int)ownerHandle, hresult));
				}

				if (originalInterface != null)
				{
					originalInterface.Dispose();
				}
			}

			/// <summary>
			/// Reads the nested private "innerData" field two levels down to reach the underlying
			/// COM data object, releases it if it is a COM object, and clears the caller's
			/// reference.
			/// </summary>
			private static void ReleaseDataObject(ref IDataObject data)
			{
				if (data != null)
				{
					// There's no accessor method for the COM object wrapped by the IDataObject,
					// so we have to use reflection.
					object innerA = data.GetType().InvokeMember("innerData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, data, null, CultureInfo.InvariantCulture);
					object innerB = innerA.GetType().InvokeMember("innerData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, innerA, null, CultureInfo.InvariantCulture);
					if (innerB != null)
					{
						if (Marshal.IsComObject(innerB))
						{
							Marshal.ReleaseComObject(innerB);
						}
					}
					data = null;
				}
			}

			/// <summary>
			/// Uses a Windows Forms data object as is and wraps a COM data object in DataObject;
			/// anything else gives null.
			/// </summary>
			private static IDataObject GetDataObject(object pDataObj)
			{
				var result = pDataObj as IDataObject;
				if (result == null)
				{
					var comData = pDataObj as System.Runtime.InteropServices.ComTypes.IDataObject;
					if(comData != null)
						result = new DataObject(comData);
				}

				return result;
			}

			/// <summary>
			/// Caches the data object for the later DragOver and Drop calls and answers with the
			/// Copy effect.
			/// </summary>
			int IOleDropTarget.OleDragEnter(object pDataObj, int grfKeyState, Int64 pt, ref int pdwEffect)
			{
				dataObject = GetDataObject(pDataObj);
				
				lastEffect = DragDropEffects.Copy;
				var args = new DragEventArgs(dataObject, grfKeyState, GetX(pt), GetY(pt), (DragDropEffects)pdwEffect, lastEffect);
				
				if (args != null)
				{
					pdwEffect = (int)args.Effect;
					lastEffect = args.Effect;
				}
				else
				{
					pdwEffect = 0;
				}

				return 0;
			}

			/// <summary>
			/// Always answers Copy, whatever effect was offered, and records the key state for use
			/// in OleDrop.
			/// </summary>
			int IOleDropTarget.OleDragOver(int grfKeyState, Int64 pt, ref int pdwEffect)
			{
				var args = new DragEventArgs(dataObject, grfKeyState, GetX(pt), GetY(pt), (DragDropEffects)pdwEffect, lastEffect);

				args.Effect = DragDropEffects.Copy;
				pdwEffect = (int) args.Effect;
				lastEffect = args.Effect;

				lastKeyState = grfKeyState;

				return 0;
			}

			/// <summary>
			/// The data object cached on enter is released here because no drop will follow.
			/// </summary>
			int IOleDropTarget.OleDragLeave()
			{
				ReleaseDataObject(ref dataObject);
				return 0;
			}

			/// <summary>
			/// A non-null data object from the drop replaces the one cached on enter. Files go to
			/// the callback only if it is active, data exists and the key state passes
			/// IsValidDropIntercept. Any action other than None ends the drop at once with 0.
			/// </summary>
			int IOleDropTarget.OleDrop(object pDataObj, int grfKeyState, Int64 pt, ref int pdwEffect)
			{
				if (pDataObj != null)
				{
					ReleaseDataObject(ref dataObject);
					dataObject = GetDataObject(pDataObj);
				}

				// During the drop the key state may be zero, so the state from the last DragOver
				// is used instead.
				if (grfKeyState == 0) 
					grfKeyState = lastKeyState;
				
				if (dropCallback.CanProcessDropFiles && dataObject != null && AddinModule.IsValidDropIntercept(grfKeyState))
				{
					var files = dataObject.GetData(DataFormats.FileDrop) as IEnumerable<string>;
					if (files != null)
					{
						var restricted = dropCallback.ProcessDropFiles(files) != DropTargetProcessActionTaken.None;
						if (restricted)
							return 0;
					}
				}

				var args = new DragEventArgs(dataObject, grfKeyState, GetX(pt), GetY(pt), (DragDropEffects)pdwEffect, lastEffect);

				if (args != null)
				{
					pdwEffect = (int)args.Effect;
				}
				else
				{
					pdwEffect = 0;
				}

				// The drop is finished, so the data object is released and the effect reset for
				// the next drag.
				ReleaseDataObject(ref dataObject);
				lastEffect = DragDropEffects.None;
				return 0;
			}

			/// <summary>
			/// The point packs x in the low 32 bits and y in the high 32 bits. For pt =
			/// 0x000000C800000064, x is 100 and y is 200. In the default unchecked context,
			/// 0xFFFFFFFF casts to -1, so negative coordinates survive.
			/// </summary>
			private static int GetX(Int64 pt)
			{
				return (int)(pt & 0xFFFFFFFF);
			}

			private static int GetY(Int64 pt)
			{
				return (int)((pt >> 32) & 0xFFFFFFFF);
			}
		}
		
		/// <summary>
		/// Owns the drop targets registered on a window and on chosen descendants, keyed by handle
		/// so a handle is never registered twice. The last newly hooked handle of each sub-window
		/// type is remembered for GetSubWindow.
		/// </summary>
		private class WindowHookTarget : IDisposable
		{
			private readonly IntPtr hwnd;
			private readonly IDropTargetCallback _callback;
			private readonly Dictionary<IntPtr, IDisposable> dropTargets = new Dictionary<IntPtr, IDisposable>();
			private readonly Dictionary<SubWindowType, IntPtr> subWindows = new Dictionary<SubWindowType, IntPtr>();

			public WindowHookTarget(IntPtr hwnd, IDropTargetCallback callback)
			{
				this.hwnd = hwnd;
				_callback = callback;
				Hook(hwnd);
			}

			public IntPtr Hwnd
			{
				get { return hwnd; }
			}

			/// <summary>
			/// Returns false for a zero handle or one already hooked; this makes repeated Refresh
			/// calls add only new windows.
			/// </summary>
			protected bool Hook(IntPtr handle)
			{
				if (handle != IntPtr.Zero && !dropTargets.ContainsKey(handle))
				{
					var dt = RegisterDragDrop(handle, _callback);
					dropTargets.Add(handle, dt);
					return true;
				}
				return false;
			}

			public IntPtr GetSubWindow(SubWindowType windowType)
			{
				if (subWindows.ContainsKey(windowType))
					return subWindows[windowType];
				return IntPtr.Zero;
			}

			/// <summary>
			/// Returns how many handles were newly hooked. For a typed hook, the most recently
			/// hooked handle overwrites any earlier one of that type.
			/// </summary>
			protected int Hook(IEnumerable<IntPtr> handles, SubWindowType windowType)
			{
				int countHooked = 0;
				foreach (var handle in handles)
				{
					if (Hook(handle))
					{
						++countHooked;

						if (windowType != SubWindowType.None)
							subWindows[windowType] = handle;						
					}
				}
				return countHooked;
			}

			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// Disposing a drop target revokes its window registration; clearing the map lets the
			/// same handles be hooked again later.
			/// </summary>
			protected virtual void Dispose(bool isDisposing)
			{
				foreach (var dropTarget in dropTargets.Values)
				{
					if (dropTarget != null)
						dropTarget.Dispose();
				}
				dropTargets.Clear();
			}

			/// <summary>
			/// Walks a chain of class names one level at a time: children of the parent with the
			/// first class, then their children with the next class, and so on. A null entry
			/// matches any class. If a level finds nothing, the walk stops and returns the windows
			/// matched at the previous level, which is the parent itself if the first class fails.
			/// </summary>
			protected static IEnumerable<IntPtr> GetChildWindowsByClasses(IntPtr parentWindow, string[] classes)
			{
				List<IntPtr> parentWindows = new List<IntPtr>();
				parentWindows.Add(parentWindow);
				foreach (var windowClass in classes)
				{
					var result = new HashSet<IntPtr>();
					foreach (IntPtr windowHandle in parentWindows)
					{
						foreach (var handle in GetChildWindowsByClassName(windowHandle, windowClass))
							result.Add(handle);
					}
					if (result.Count == 0)
					{
						var handlesList = string.Join(",", parentWindows.Select(handle => handle.ToString("X")));
						Utils.TraceVerbose("Unable to find any child windows of class '{0}' for windows {1}. Top-level search window {2:X}, class chain {3}", windowClass, handlesList, parentWindow.ToInt64(), string.Join(",", classes));
						break;
					}
					else
					{
						parentWindows.Clear();
						parentWindows.AddRange(result);
					}
				}
				return parentWindows;
			}

			/// <summary>
			/// Enumerates child windows of one class by moving FindWindowEx's childAfter forward; a
			/// repeated handle also ends the loop, which guards against cycling forever.
			/// </summary>
			private static IEnumerable<IntPtr> GetChildWindowsByClassName(IntPtr parentWindow, string className)
			{
				var found = new HashSet<IntPtr>();
				IntPtr childAfter = IntPtr.Zero;

				while (true)
				{
					var child = NativeMethods.FindWindowEx(parentWindow, childAfter, className, null);
					if (child == IntPtr.Zero || !found.Add(child))
						break;
					
					yield return child;
					childAfter = child;
				}
			}
			
			/// <summary>
			/// No-op here; subclasses re-run their window search so that newly created child
			/// windows get hooked.
			/// </summary>
			public virtual void Refresh()
			{ }
		}
		
		private class Outlook2013InlineResponseTarget : Outlook2013InspectorHookTarget
		{
			public Outlook2013InlineResponseTarget(IntPtr hwnd, IDropTargetCallback callback, bool supportOutlook2019)
				: base(hwnd, callback, supportOutlook2019)
			{ }

			/// <summary>
			/// Searches from the host window's rctrl_renwnd32 children instead of the host window
			/// itself.
			/// </summary>
			protected override IEnumerable<IntPtr> RootHwnds
			{
				get
				{
					return GetChildWindowsByClasses(Hwnd, new[] { "rctrl_renwnd32" });
				}
			}
		}

		private class Outlook2013InspectorHookTarget : WindowHookTarget
		{
			public Outlook2013InspectorHookTarget(IntPtr hwnd, IDropTargetCallback callback, bool useOutlook2019)
				: base(hwnd, callback)
			{
				UseOutlook2019 = useOutlook2019;
			}

			/// <summary>
			/// Start windows for the class-path searches; by default only the hooked window itself.
			/// </summary>
			protected virtual IEnumerable<IntPtr> RootHwnds
			{
				get
				{
					yield return Hwnd;
				}
			}

			public bool UseOutlook2019 { get; set; }
			
			/// <summary>
			/// In these class chains a null step matches a window of any class at that depth.
			/// </summary>
			private static string[] HtmlEditorClassPath = { "AfxWndW", "AfxWndW", null, "AfxWndA", "_WwB", "_WwG" };
			private static string[] AttachmentBoxClassPath = { "AfxWndW", "AfxWndW", null, "RichEdit20WPT" };

			private static string[] Outlook2019AttachmentBoxClassPath = new[] { "rctrl_renwnd32", "AfxWndW", "AfxWndW", null, "rctrl_renwnd32" };
			private static string[] Outlook2019HtmlEditorClassPath = new[] { "rctrl_renwnd32", "AfxWndW", "AfxWndW", null, "AfxWndA", "_WwB", "_WwG" };

			/// <summary>
			/// Hooks the editor and attachment-box windows below each root. With UseOutlook2019
			/// set, the extra paths are searched too, and a window they find replaces the
			/// remembered sub-window of that type.
			/// </summary>
			public void HookAttachmentBox()
			{
				foreach (var parentWindow in RootHwnds)
				{
					Hook(GetChildWindowsByClasses(parentWindow, HtmlEditorClassPath), SubWindowType.HtmlEditor);
					Hook(GetChildWindowsByClasses(parentWindow, AttachmentBoxClassPath), SubWindowType.AttachmentBox);
					if (UseOutlook2019)
					{
						Hook(GetChildWindowsByClasses(parentWindow, Outlook2019AttachmentBoxClassPath), SubWindowType.AttachmentBox);
						Hook(GetChildWindowsByClasses(parentWindow, Outlook2019HtmlEditorClassPath), SubWindowType.HtmlEditor);
					}
				}
			}

			public override void Refresh()
			{
				HookAttachmentBox();
			}
		}

		/// <summary>
		/// Shared drop handling: the files are attached through a container made per drop.
		/// ResolveAction turns a successful attach into the action reported back to the drop
		/// target.
		/// </summary>
		private abstract class DropFileCallbackBase<T> : IDropTargetCallback where T : IOutlookItemContainer
		{
			protected abstract T CreateContainer();
			private readonly AddinModule _mdl;

			protected AddinModule Module
			{
				get { return _mdl; }
			}
			
			public DropFileCallbackBase(AddinModule mdl)
			{
				_mdl = mdl;
			}

			public bool CanProcessDropFiles
			{
				get
				{
					return OutlookItemEvents.CanBeActivated;
				}
			}
			
			/// <summary>
			/// A non-null, non-empty file list is capped at AgentMaxFilesToDrop when that setting
			/// is positive; with a limit of 2, five files become the first two. The container is
			/// disposed after use. None is returned when nothing was attached or the callback is
			/// inactive.
			/// </summary>
			public DropTargetProcessActionTaken ProcessDropFiles(IEnumerable<string> files)
			{
				if (files != null && CanProcessDropFiles)
				{
					List<String> filesRef = new List<string>(files);
					if (filesRef.Count > 0)
					{
						var argFiles = filesRef.AsEnumerable();
						var countLimit = MigrationUtils.Instance.CurrentSettings.AgentMaxFilesToDrop;
						if (countLimit > 0)
						{
							argFiles = argFiles.Take(countLimit);
						}
						using (var container = CreateContainer())
						{
							if (Module.Logic.ExecuteAttachFiles(argFiles.ToArray(), container, false, requireUserPermission: true))
							{
								return ResolveAction(container);
							}
						}
					}
				}

				return DropTargetProcessActionTaken.None;
			}

			protected virtual DropTargetProcessActionTaken ResolveAction(T container)
			{
				return DropTargetProcessActionTaken.Processed;
			}
		}

		private sealed class InspectorDropFileCallback : DropFileCallbackBase<OutlookItemContainerInspector>
		{
			private readonly object _inspector;

			public InspectorDropFileCallback(object inspector, AddinModule mdl)
				: base(mdl)
			{
				_inspector = inspector;
			}
			
			protected override OutlookItemContainerInspector CreateContainer()
			{
				return new OutlookItemContainerInspector(Module, _inspector, true);
			}
		}
		
		private class InlineResponseDropFileCallback : DropFileCallbackBase<OutlookItemContainerInlineResponse>
		{
			private readonly object _explorer;
			
			public InlineResponseDropFileCallback(object explorer, AddinModule mdl)
				: base(mdl)
			{
				_explorer = explorer;
			}

			protected override OutlookItemContainerInlineResponse CreateContainer()
			{
				return new OutlookItemContainerInlineResponse(Module, _explorer, true);
			}
			
			/// <summary>
			/// Reports that the target was destroyed when attaching opened a new window, so the
			/// passthrough target does not call into the old window's drop target.
			/// </summary>
			protected override DropTargetProcessActionTaken ResolveAction(OutlookItemContainerInlineResponse container)
			{
				if (container == null) 
					throw new ArgumentNullException("container");
				
				if (!container.NewWindowCreated)
					return DropTargetProcessActionTaken.Processed;
				
				return DropTargetProcessActionTaken.ProcessedAndTargetDestroyed;
			}
		}
		
		/// <summary>
		/// Pairs an inline-response container with its event handler. Dispose detaches the
		/// handler's connection before disposing it, then disposes the container. KeyObject is the
		/// container itself.
		/// </summary>
		private struct InlineItemContainerInfo : IDisposable
		{
			public OutlookItemContainerInlineResponse ItemContainer { get; set; }
			public OutlookItemEvents EventHandler { get; set; }

			public object KeyObject
			{
				get { return ItemContainer; }
			}

			public void Dispose()
			{
				if (EventHandler != null)
				{
					EventHandler.RemoveConnection();
					EventHandler.Dispose();
				}
				if (ItemContainer != null)
					ItemContainer.Dispose();
			}
		}

		private class OpenFileInWordDialog : IFileDialogWithInitialFolder
		{
			private string[] selectedFiles;

			public string InitialFolder { get; set; }
			public string[] SelectedFiles
			{
				get { return selectedFiles; }
			}

			/// <summary>
			/// The helper fills selectedFiles directly through its out parameter, and its return
			/// value reports the dialog's result.
			/// </summary>
			public bool ShowDialog(System.Windows.Forms.IWin32Window owner)
			{
				return DisplayAttachFilesDialogMsWord(InitialFolder, out selectedFiles);
			}
		}		

		private sealed class OutlookItemAttachments : IOutlookAttachmentsContainer, IDisposable
		{
			private readonly IOutlookAttachmentInfo[] attachments;

			public OutlookItemAttachments(IOutlookAttachmentInfo[] attachments)
			{
				this.attachments = attachments;
			}

			/// <summary>
			/// Each attachment must implement IDisposable, because it is cast before being
			/// disposed; a null array disposes nothing.
			/// </summary>
			public void Dispose()
			{
				foreach (var attachment in GetFileAttachments())
				{
					((IDisposable)attachment).Dispose();
				}
			}

			public IEnumerable<IOutlookAttachmentInfo> GetFileAttachments()
			{
				if (attachments != null)
				{
					foreach (var attachment in attachments)
					{
						yield return attachment;
					}
				}
			}

			public bool HasAttachments()
			{
				return attachments != null && attachments.Length > 0;
			}
		}

		private sealed partial class OutlookItemRef : IOutlookAttachmentsContainer
		{
			private readonly object comItem;

			/// <summary>
			/// Fetched lazily by the Attachments property and released in Dispose.
			/// </summary>
			private Outlook.Attachments attachments = null;
			private bool attachmentsChecked;
			private bool fileAttachmentsOnly = true;

			public OutlookItemRef(object comItem)
			{
				this.comItem = comItem;
			}

			public void Dispose()
			{
				if (attachments != null)
				{
					OutlookProcessingLogic.ReleaseComObject(attachments);
				}
			}

			private Outlook.Attachments Attachments
			{
				get
				{
					// The flag, not a null check, stops a second lookup, so a null result is not
					// fetched again.
					if (!attachmentsChecked)
					{
						attachmentsChecked = true;
						attachments = (Outlook.Attachments)OutlookProcessingLogic.GetComProperty(comItem, "Attachments");
					}
					return attachments;
				}
			}

			/// <summary>
			/// Stops at the first attachment yielded, releasing that COM object, so at most one is
			/// fetched to answer.
			/// </summary>
			public bool HasAttachments()
			{
				bool found = false;
				foreach (var attachment in GetInnerAttachments())
				{
					found = true;
					OutlookProcessingLogic.ReleaseComObject(attachment);
					break;
				}
				return found;
			}

			public bool FileAttachmentsOnly
			{
				get { return fileAttachmentsOnly; }
				set { fileAttachmentsOnly = value; }
			}
		}
	}
}
