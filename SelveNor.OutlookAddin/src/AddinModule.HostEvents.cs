using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using AddinExpress.MSO;
using SelveNor.WCF;
using SelveNor.WinUI;
using Outlook = Microsoft.Office.Interop.Outlook;
using stdole;

namespace SelveNor {
  public sealed partial class AddinModule : AddinExpress.MSO.ADXAddinModule, IFormPresenter, IAddinHost {

    #region ADXAddinModule events
    private void AddinModule_AddinStartupComplete(object sender, EventArgs e) {
      OverrideOutlookPolicies();
      openFileDialogReplaceOpen.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      try {
        Init();
        if (hookLogic == null) {
          hookLogic = new AddinLogic(Logic);
          Utils.RegisterDisposableService(hookLogic);
        }
        hookLogic.Install();
        Trace.TraceInformation("Host version: " + HostVersion);
        processor.Subscribe(this);
        FileSelector.RunRefreshInfoOnPolicy();
      } catch (Exception exception) {
        Utils.Trace(exception);
      }

      // Registers a lazy factory; the body runs when an IUploaderService is first requested, not
      // here. A timeout of zero or less skips attaching. A new service is started only when
      // attaching yields null and ClassFactory.HasInstance is true. Exceptions are traced and
      // rethrown to whoever requested the service.
      ClassFactory.Instance.Register<IUploaderService>(classFactory => {
        try {
          int timeout = MigrationUtils.Instance.CurrentSettings.ConnectWindowsAgentTimeout;
          IUploaderService service = timeout > 0
              ? UploaderServiceCommon.AttachToUploadingService(TimeSpan.FromSeconds(timeout), true)
              : null;
          if (service == null && ClassFactory.HasInstance) {
            service = UploaderServiceCommon.StartUploadingService();
          }
          return service;
        } catch (Exception exception) {
          Utils.Trace(exception);
          throw;
        }
      });

      HostParameters.MsOfficeHostMajorVersion = (MsOfficeVersion)HostMajorVersion;
      ApplyResources();

      bool watchInspector;
      // A missing setting becomes default(WatchInspectorMode); watching is then on only if that
      // value is Always or ProgrammaticStartOnly.
      switch (MigrationUtils.Instance.CurrentSettings.GetEnumPolicySetting<WatchInspectorMode>("WatchInspectorMode").GetValueOrDefault()) {
        case WatchInspectorMode.Always:
          watchInspector = true;
          break;
        case WatchInspectorMode.ProgrammaticStartOnly:
          // Every start mode except the one with numeric value 1 turns watching on.
          watchInspector = HostStartMode != (ADXHostStartMode)1;
          break;
        default:
          watchInspector = false;
          break;
      }
      if (watchInspector) {
        // Checks once now; the timer keeps polling after that.
        CheckForModalInspector();
        timerWatchForInspector.Enabled = true;
      }
      Trace.WriteLine("StartupComplete finished");
    }

    private static RunningStateEnum RunningState {
      get {
        return _runningState;
      }
      // Only a real change logs. Entering ShutdownBegun terminates the agent when
      // CloseAgentOnQuitOutlook is true, and a missing policy counts as false.
      set {
        if (_runningState != value) {
          _runningState = value;
          Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Running state: {0}", value));
          if (_runningState == RunningStateEnum.ShutdownBegun
              && ClassFactory.Instance.SettingsProvider.CurrentSettings.GetBoolPolicySetting("CloseAgentOnQuitOutlook").GetValueOrDefault(false)) {
            MigrationUtils.Instance.WcfHelper.TerminateAgent();
          }
        }
      }
    }

    private bool isRibbonInterface {
      get {
        return Logic.IsRibbonInterface;
      }
    }

    /// <summary>
    /// Collapses _appt_, _inline_ and _meeting_ to a single underscore and renames
    /// OptionSecureSend. Example: "btn_inline_Send" becomes "btn_Send". The regex is built on first
    /// use and cached in a static field.
    /// </summary>
    static string ReplaceKnownDedupVerbs(string id) {
      if (replaceKnownDedupVerbsRegex == null) {
        replaceKnownDedupVerbsRegex = new Regex("_(appt|inline|meeting)_", RegexOptions.None);
      }
      return replaceKnownDedupVerbsRegex.Replace(id, "_").Replace("OptionSecureSend", "OptionPrivateMessage");
    }

    /// <summary>
    /// "_wrapped" is removed before the verb markers. Example: "btn_appt_Send_wrapped" becomes
    /// "btn_Send".
    /// </summary>
    private static string GetRibbonId(string id) {
      return ReplaceKnownDedupVerbs(id.Replace("_wrapped", ""));
    }

    static void SetAttributeIfEmpty(XmlElement element, string attributeName, string setValue) {
      SetAttributeIfEmpty(element, attributeName, attributeName, setValue);
    }

    /// <summary>
    /// Writes setAttributeName only when attributeName is blank and, if the two names differ,
    /// setAttributeName is blank too. So a static label="X" stops getLabel from being added, and an
    /// existing callback is never overwritten.
    /// </summary>
    private static void SetAttributeIfEmpty(XmlElement element,
        string attributeName, string setAttributeName, string setValue) {
      if (string.IsNullOrWhiteSpace(element.GetAttribute(attributeName))) {
        if (attributeName == setAttributeName
            || string.IsNullOrWhiteSpace(element.GetAttribute(setAttributeName))) {
          element.SetAttribute(setAttributeName, setValue);
        }
      }
    }

    /// <summary>
    /// The id is rewritten to the known id first, so every callback and the customPictures key
    /// below use the rewritten id. Each flag adds a callback only where neither the static
    /// attribute nor the callback is already present.
    /// </summary>
    private void SetAttributes(XmlElement element, ButtonIdCollection knownIds, RibbonElementAttributes attributes, ISharedFolder sharedFolder) {
      string id = element.GetAttribute("id");
      string ribbonId = knownIds.PickId(id) ?? id;
      element.SetAttribute("id", ribbonId);
      if ((attributes & RibbonElementAttributes.Action) == RibbonElementAttributes.Action) {
        SetAttributeIfEmpty(element, "onAction", "onActionCommon_Callback");
      }
      if ((attributes & RibbonElementAttributes.Label) == RibbonElementAttributes.Label) {
        SetAttributeIfEmpty(element, "label", "getLabel", "getLabel_Callback");
      }
      if ((attributes & RibbonElementAttributes.Description) == RibbonElementAttributes.Description) {
        SetAttributeIfEmpty(element, "description", "getDescription", "getDescription_Callback");
      }
      if ((attributes & RibbonElementAttributes.Visible) == RibbonElementAttributes.Visible) {
        SetAttributeIfEmpty(element, "visible", "getVisible", "getVisible_Callback");
        SetAttributeIfEmpty(element, "enabled", "getEnabled", "getEnabled_Callback");
        SetAttributeIfEmpty(element, "keytip", "getKeytip", "getKeytip_Callback");
      }
      if ((attributes & RibbonElementAttributes.Tips) == RibbonElementAttributes.Tips) {
        SetAttributeIfEmpty(element, "screentip", "getScreentip", "getScreenTip_Callback");
        SetAttributeIfEmpty(element, "supertip", "getSupertip", "getSuperTip_Callback");
      }
      if ((attributes & RibbonElementAttributes.Image) == RibbonElementAttributes.Image) {
        SetAttributeIfEmpty(element, "showImage", "getShowImage", "getShowImage_Callback");
        // A named imageMso takes precedence, so no image callback is added.
        if (string.IsNullOrWhiteSpace(element.GetAttribute("imageMso"))) {
          SetAttributeIfEmpty(element, "image", "getImage", "getImage_Callback");
        }
      }
      if ((attributes & RibbonElementAttributes.Size) == RibbonElementAttributes.Size) {
        SetAttributeIfEmpty(element, "size", "getSize", "getSize_Callback");
      }
      // This sees an image attribute only when the source XML gave a static one, because the
      // callback pass above never writes "image". Names containing a directory separator are not
      // looked up in the shared folder. The bytes are cached under the rewritten id, and the
      // static attribute is swapped for getImageDirect_Callback.
      if (sharedFolder != null && (attributes & RibbonElementAttributes.Image) == RibbonElementAttributes.Image) {
        string image = element.GetAttribute("image");
        if (!string.IsNullOrWhiteSpace(image) && !image.Contains(Path.DirectorySeparatorChar)) {
          using (Stream pictureSource = sharedFolder.Open(image)) {
            if (pictureSource != null) {
              var buffer = new byte[pictureSource.Length];
              pictureSource.Read(buffer, 0, buffer.Length);
              element.RemoveAttribute("image");
              customPictures[ribbonId] = buffer;
              element.SetAttribute("getImage", "getImageDirect_Callback");
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns null for a null control, an unknown id or any decoding failure; no exception reaches
    /// the ribbon. The bytes are decoded again on every call.
    /// </summary>
    public IPictureDisp getImageDirect_Callback(IRibbonControl control) {
      try {
        if (control == null) {
          throw new ArgumentNullException("control");
        }
        string targetId = control.Id;
        if (customPictures.ContainsKey(targetId)) {
          using (var stream = new MemoryStream(customPictures[targetId])) {
            using (Image image = Image.FromStream(stream)) {
              return PictureConverter.ImageToPictureDisp(image);
            }
          }
        }
      } catch {
      }
      return null;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void AddinModule_OnRibbonBeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e) {
      try {
        StartInitializePlugin();
        // Trailing NUL characters are stripped because XML parsing rejects them.
        string str = e.Xml.TrimEnd('\0');
        if (Utils.EnvironmentInfo.VerboseLoggingEnabled) {
          Utils.TraceVerbose(e.RibbonId + " being initialized with " + str);
        }

        // The IMLayerUI ribbon always gets empty XML. If anything throws, e.Xml keeps the value
        // the host supplied.
        if (e.RibbonId == "Microsoft.Mso.IMLayerUI") {
          e.Xml = "";
        } else {
          e.Xml = HandleRibbonBeforeLoad(e.RibbonId, str);
          if (Utils.EnvironmentInfo.VerboseLoggingEnabled && str != e.Xml) {
            Utils.TraceVerbose(e.RibbonId + " is initialized with " + e.Xml);
          }
        }
      } catch (Exception x) {
        Utils.Trace(x);
      }
    }

    /// <summary>
    /// Replaces the ribbon element of the host XML with RibbonXML/&lt;ribbonId&gt;.xml from the
    /// shared data provider, when that file exists, then prunes for the host version. The "ns"
    /// prefix is bound to the document's own root namespace, so the queries work with whichever
    /// customUI namespace the host sent. applyResourcesAfterRibbonLoad is reset on each call and
    /// set only when a replacement file is found.
    /// </summary>
    private string HandleRibbonBeforeLoad(string ribbonId, string xml) {
      applyResourcesAfterRibbonLoad = false;
      var ribbonDoc = new XmlDocument();
      ribbonDoc.LoadXml(xml);
      
      var nsmgr = new XmlNamespaceManager(ribbonDoc.NameTable);
      string customUiNs = ribbonDoc.DocumentElement.NamespaceURI;
      nsmgr.AddNamespace("ns", customUiNs);

      var sharedDataProvider = settingsProviderFile.SharedDataProvider;
      if (sharedDataProvider != null) {
        var folder = sharedDataProvider.GetFolder("RibbonXML");
        using (var stream = folder?.Open(ribbonId + ".xml")) {
          if (stream != null) {
            var originalDoc = new XmlDocument();
            try {
              originalDoc.Load(stream);
            } catch (Exception ex) {
              Utils.Trace(ex);
            }

            var knownIds = new ButtonIdCollection();
            ADXRibbonTab targetTab;
            var targetTabAttribute = originalDoc.SelectSingleNode("ribbon/@selveNorPrototype") as XmlAttribute;
            // The three known host ribbons map to a fixed tab. Any other ribbon picks its tab from
            // selveNorPrototype ("compose" or "appointment"), falling back to the inline response
            // tab. The attribute is then removed so it never reaches Office.
            switch (ribbonId) {
              case "Microsoft.Outlook.Explorer":
                targetTab = adxRibbonTabInlineResponse;
                break;
              case "Microsoft.Outlook.Mail.Compose":
                targetTab = adxRibbonTabSendMsg;
                break;
              case "Microsoft.Outlook.Appointment":
                targetTab = adxRibbonTabMeetings;
                break;
              default:
                switch (targetTabAttribute?.Value) {
                  case "compose":
                    targetTab = adxRibbonTabSendMsg;
                    break;
                  case "appointment":
                    targetTab = adxRibbonTabMeetings;
                    break;
                  default:
                    targetTab = adxRibbonTabInlineResponse;
                    break;
                }
                
                break;
            }
            if (targetTabAttribute != null) {
              targetTabAttribute.OwnerElement.RemoveAttributeNode(targetTabAttribute);
            }
            // The ids collected from the chosen tab drive the PickId rewriting in every
            // SetAttributes call below.
            knownIds.CollectKnownIds(targetTab);
            applyResourcesAfterRibbonLoad = true;

            foreach (XmlElement xmlGroup in originalDoc.GetElementsByTagName("group")) {
              SetAttributes(xmlGroup, knownIds, RibbonElementAttributes.Label | RibbonElementAttributes.Tips, folder);
            }

            foreach (XmlElement xmlButton in originalDoc.GetElementsByTagName("button")) {
              RibbonElementAttributes attributes = RibbonElementAttributes.Action
                  | RibbonElementAttributes.Label | RibbonElementAttributes.Description | RibbonElementAttributes.Image
                  | RibbonElementAttributes.Tips;
              // Buttons inside a splitButton get no visible, enabled or keytip callbacks; the
              // splitButton itself gets them below.
              if (xmlButton.ParentNode.Name != "splitButton") {
                attributes |= RibbonElementAttributes.Visible;
              }
              SetAttributes(xmlButton, knownIds, attributes, folder);
            }
            // defaultButton is consumed and removed here. Only the first mapping per split button
            // id is kept; later ribbon loads never overwrite it. The pair holds the original
            // default id and its known id, or the original id twice when none is known.
            foreach (XmlElement xmlSplitButton in originalDoc.GetElementsByTagName("splitButton")) {
              SetAttributes(xmlSplitButton, knownIds, RibbonElementAttributes.Visible | RibbonElementAttributes.Size, folder);

              string defaultButton = xmlSplitButton.GetAttribute("defaultButton");
              if (!string.IsNullOrWhiteSpace(defaultButton)) {
                xmlSplitButton.RemoveAttribute("defaultButton");
                // This is read after SetAttributes, so it is the rewritten id.
                string splitButtonId = xmlSplitButton.GetAttribute("id");
                if (!string.IsNullOrWhiteSpace(splitButtonId)) {
                  if (!defaultRibbonButtons.ContainsKey(splitButtonId)) {
                    string alternateButtonId = knownIds.PickId(defaultButton);
                    if (string.IsNullOrEmpty(alternateButtonId)) {
                      alternateButtonId = defaultButton;
                    }
                    defaultRibbonButtons[splitButtonId] = Tuple.Create(defaultButton, alternateButtonId);
                  }
                }
              }
            }

            foreach (XmlElement xmlMenu in originalDoc.GetElementsByTagName("menu")) {
              SetAttributes(xmlMenu, knownIds, RibbonElementAttributes.Description | RibbonElementAttributes.Visible | RibbonElementAttributes.Tips, folder);
            }

            var ribbonElement = originalDoc.DocumentElement;
            // When the root is not named "ribbon", the host XML is kept apart from the version
            // pruning below.
            if (ribbonElement.Name != "ribbon") {
              Utils.TraceError("Xml for replacement ribbon " + ribbonId + " does not have root element ribbon");
            } else {
              var replacedNode = ribbonDoc.SelectSingleNode("ns:customUI/ns:ribbon", nsmgr);
              if (replacedNode == null) {
                Utils.TraceError("Unable to locate element to replace for ribbon " + ribbonId
                    + ": path ns:customUI/ns:ribbon does not resolve to an XML element with namespace " + customUiNs
                    + ". Check the namespace.");
              } else {
                // ImportNode deep-copies the replacement ribbon into ribbonDoc. The replacement
                // file's elements have no namespace, so serializing writes xmlns="" on the
                // imported element. Removing that text and reparsing puts the imported elements
                // into the customUI default namespace, which the ns:-prefixed XPath queries below
                // rely on.
                var clonedNode = ribbonDoc.ImportNode(ribbonElement, true);
                replacedNode.ParentNode.ReplaceChild(clonedNode, replacedNode);
                // remove default namespace declaration
                string newXml = ribbonDoc.OuterXml.Replace("xmlns=\"\"", "");
                ribbonDoc.LoadXml(newXml);
              }
            }
          }
        }
      }

      #region Outlook 2016 release compatibility
      // Below host major version 15 the TabComposeTools tab set is removed, and so is
      // contextualTabs if that leaves it empty.
      if (ribbonId == "Microsoft.Outlook.Explorer" && HostMajorVersion < 15) {
        var composeToolsSetNode = ribbonDoc.SelectSingleNode("ns:customUI/ns:ribbon/ns:contextualTabs/ns:tabSet[@idMso='TabComposeTools']", nsmgr);
        if (composeToolsSetNode != null) {
          var contextualTabsNode = composeToolsSetNode.ParentNode;
          contextualTabsNode.RemoveChild(composeToolsSetNode);
          if (contextualTabsNode.ChildNodes.Count == 0) {
            contextualTabsNode.ParentNode.RemoveChild(contextualTabsNode);
          }
        }
      }
      #endregion

      #region Outlook 2010 compatibility
      // Below host major version 16 the BrowseToAttach command is removed, and so is commands if
      // that leaves it empty.
      if (HostMajorVersion < 16) {
        XmlNode browseToAttachCommandNode = ribbonDoc.SelectSingleNode("ns:customUI/ns:commands/ns:command[@idMso='BrowseToAttach']", nsmgr);
        if (browseToAttachCommandNode != null) {
          var commandsNode = browseToAttachCommandNode.ParentNode;
          commandsNode.RemoveChild(browseToAttachCommandNode);
          if (commandsNode.ChildNodes.Count == 0) {
            commandsNode.ParentNode.RemoveChild(commandsNode);
          }
        }
      }
      #endregion

      // setting getVisible to "true" makes the tab container visible even if none of the tabs is actually visible
      XmlNodeList tabs = ribbonDoc.SelectNodes("ns:customUI/ns:ribbon/ns:tabs/ns:tab", nsmgr);
      if (tabs != null) {
        foreach (XmlNode tabNode in tabs) {
          XmlAttribute getVisibility = tabNode.Attributes["getVisible"];
          if (getVisibility != null) {
            tabNode.Attributes.Remove(getVisibility);
          }
        }
      }
      
      // Resources are reapplied only when a replacement file was used and the ribbon had already
      // loaded once, i.e. on a reload.
      if (applyResourcesAfterRibbonLoad && _ribbonLoaded) {
        this.ApplyResources(new UpdateResourceWorker { ReloadAfterAction = true });
      }

      // Only the root element is serialized, so no XML declaration is returned.
      return ribbonDoc.DocumentElement.OuterXml;
    }

    /// <summary>
    /// If the factory or the dictionary Add throws (Add throws on a duplicate hwnd), the target is
    /// disposed and the exception rethrown. Only after a successful Add is it registered for
    /// disposal and refreshed.
    /// </summary>
    private void HookInspector(Func<WindowHookTarget> targetFactory) {
      WindowHookTarget target = null;
      try {
        target = targetFactory();
        inspectorsHooked.Add(target.Hwnd, target);
      } catch {
        if (target != null) {
          target.Dispose();
        }

        throw;
      }

      Utils.RegisterDisposableService(target);
      target.Refresh();
    }

    /// <summary>
    /// When the window already has a drop target stored in this property, a DropTargetPassthrough
    /// built from that pointer is registered instead. If the existing object is not an
    /// IOleDropTarget, or registration fails, a new DropTarget is used. The wrapper from
    /// GetObjectForIUnknown is released on every path.
    /// </summary>
    private static IDisposable RegisterDragDrop(IntPtr hwnd, IDropTargetCallback dropCallback) {
      IntPtr existingDropTarget = NativeMethods.GetProp(hwnd, "OleDropTargetInterface");
      if (existingDropTarget != IntPtr.Zero) {
        var existingTarget = Marshal.GetObjectForIUnknown(existingDropTarget);
        DropTargetPassthrough registeredTarget = null;
        try {
          if (existingTarget is IOleDropTarget) {
            registeredTarget = new DropTargetPassthrough(existingDropTarget, dropCallback);
            if (!RegisterDragDrop(hwnd, registeredTarget)) {
              registeredTarget.Dispose();
              registeredTarget = null;
            }
          }
        } catch {
          if (registeredTarget != null) {
            registeredTarget.Dispose();
          }

          throw;
        } finally {
          try {
            if (existingTarget != null && Marshal.IsComObject(existingTarget)) {
              Marshal.ReleaseComObject(existingTarget);
            }
          } catch {
          }
        }

        if (registeredTarget != null) {
          return registeredTarget;
        }
      }

      DropTarget target = null;
      Utils.TraceVerbose("Registering DropTarget for {0:X}", (int)hwnd);
      target = new DropTarget(hwnd, dropCallback);
      try {
        RegisterDragDrop(hwnd, target);
      } catch {
        target.Dispose();
        throw;
      }

      return target;
    }

    /// <summary>
    /// On failure, revokes the current registration and registers once more. If the revoke fails
    /// there is no second attempt and false is returned.
    /// </summary>
    private static bool RegisterDragDrop(IntPtr hwnd, IOleDropTarget target) {
      int result = NativeMethods.OleRegisterDragDrop(hwnd, target);
      Utils.TraceVerbose("Registering DragDrop for {0:X}", (int)hwnd);
      if (result != 0) {
        int revokeResult = NativeMethods.OleRevokeDragDrop(hwnd);
        if (revokeResult == 0) {
          Trace.TraceInformation("re-registering DragDrop for {0:X}", (int)hwnd);
          result = NativeMethods.OleRegisterDragDrop(hwnd, target);
          if (result != 0) {
            Utils.TraceError(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "Unable to register DragDrop for {0:X}: error {1:X}", (int)hwnd, result));
          }
        }
      }

      return result == 0;
    }

    /// <summary>
    /// True only when bit 0 of the key state is set.
    /// </summary>
    private static bool IsValidDropIntercept(int grfKeyState) {
      return (grfKeyState & 1) == 1;
    }

    /// <summary>
    /// Returns false only when no window handle can be obtained, which makes RunUpdateUiAction try
    /// again. It returns true when hooking is turned off by setting or unavailable, so no retry
    /// follows. Reading Width checks that the inspector object still works; if it throws, the
    /// active inspector is used instead. An already hooked hwnd is refreshed, not hooked twice.
    /// </summary>
    private bool HookInspectorDrop(object inspector) {
      if (OutlookItemEvents.CanBeActivated && !MigrationUtils.Instance.CurrentSettings.NoInterceptDragDrop) {
        // inspector could become invalid by the time intercept setting is asserted, so it's good to attempt this at least twice
        try {
          _ = ((Outlook._Inspector)inspector).Width;
        } catch {
          inspector = OutlookApp.ActiveInspector();
        }

        IntPtr hwnd;
        try {
          hwnd = GetOutlookWindowHandle(inspector);
        } catch {
          hwnd = IntPtr.Zero;
        }

        if (hwnd != IntPtr.Zero) {
          WindowHookTarget target;
          if (!inspectorsHooked.ContainsKey(hwnd)) {
            Trace.TraceInformation("Hooking drag-and-drop for inspector window: 0x{0:X}", hwnd);
            HookInspector(() => new Outlook2013InspectorHookTarget(hwnd, new InspectorDropFileCallback(inspector, this), SupportOutlook2019));
          } else {
            target = inspectorsHooked[hwnd];
            target.Refresh();
          }

          return true;
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// A false result or an exception schedules another run through RegisterUpdateUiAction until
    /// the retries are used up. With 2 retries the action runs at most 3 times.
    /// </summary>
    private void RunUpdateUiAction(Func<bool> action, int availableRetries) {
      bool available;
      try {
        available = action();
      } catch (Exception exception) {
        Utils.Trace(exception);
        available = false;
      }

      if (!available && availableRetries > 0) {
        --availableRetries;
        RegisterUpdateUiAction(() => RunUpdateUiAction(action, availableRetries));
      }
    }

    /// <summary>
    /// The first run uses the inspector passed in; retries use ActiveInspector, since the original
    /// may no longer be valid. A null inspector counts as success and stops retrying.
    /// </summary>
    private void RunUpdateUiActionOnInspector(Func<object, bool> actionOnInspector, object currentInspector) {
      bool firstRun = true;
      RunUpdateUiAction(() => {
        object inspector;
        if (firstRun) {
          inspector = currentInspector;
          firstRun = false;
        } else {
          try {
            inspector = OutlookApp.ActiveInspector();
          } catch {
            inspector = null;
          }
        }
        return inspector == null || actionOnInspector(inspector);
      }, 2);
    }

    private void OnWindowActivate() {
      try {
        LoadUploaderDaemon();
        FormUtils.Install();

        // Only the first activation while Initializing moves the state on.
        if (RunningState == AddinModule.RunningStateEnum.Initializing) {
          RunningState = AddinModule.RunningStateEnum.Initialized;
        }
      } catch (Exception exception) {
        Utils.Trace(exception);
      }
    }

    private void adxOutlookEvents_InspectorActivate(object sender, object inspector, string folderName) {
      try {
        OnWindowActivate();
        RunUpdateUiActionOnInspector(HookInspectorDrop, inspector);
      } catch (Exception exception) {
        Utils.Trace(exception);
      }
    }

    private void adxOutlookEvents_InspectorClose(object sender, object inspector, string folderName) {
      object currentItem = null;
      try {
        var inspectorReal = (Outlook._Inspector)inspector;
        this.SavePosition(inspectorReal);
        Trace.TraceInformation("Inspector close event");
        currentItem = inspectorReal.CurrentItem;
        var mailItem = OutlookProcessingLogic.WrapItem(currentItem);
        Trace.TraceInformation("Inspector close event - current item");
        if (mailItem == null) {
          return;
        }
        ItemId id = OutlookProcessingLogic.GetItemId(mailItem, AddIdMode.None);
        if (id.IsEmpty) {
          return;
        }

        HashSet<Guid> ids = new HashSet<Guid>();
        HashSet<IProgressWindowInspector> removedObjects = new HashSet<IProgressWindowInspector>();
        // Each source object is handled once. Only its first file is examined: if that file is
        // resending, the session is kept. With no files, nothing is collected.
        progressWindows.Remove(
            id,
            sourceObject => {
              if (!removedObjects.Add(sourceObject)) {
                return;
              }
              foreach (FileItem file in sourceObject.UploadStateHandler.Files) {
                if (file.IsResending) {
                  return;
                }

                ids.Add(sourceObject.SessionWorker.GetSessionInfo().SessionId);
                return;
              }
            });

        // Failures are swallowed per object so that one bad control does not stop the rest from
        // being released.
        foreach (IProgressWindowInspector removedObject in removedObjects) {
          try {
            Control removedControl = removedObject as Control;
            if (removedControl != null && !removedControl.IsDisposed) {
              Form form = removedControl.FindForm();
              if (form != null && !form.IsDisposed
                  && form is ExternalWindowProgressHost) {
                // external window gets destroyed once it has no controls
                form.Close();
              }
            }
            removedObject.ReleaseControl();
          } catch {
          }
        }

        // Removal runs on a task so the close event does not wait for the uploader service.
        if (ids.Count > 0) {
          Trace.TraceInformation("Removing attachments associated with the Inspector");
          var toDelete = ids.ToArray();
          Task.Factory.StartNew(() => MigrationUtils.Instance.ActOnUploaderService(s => s.RemoveAttachments(toDelete, null),
              Utils.Trace));
        }
      } catch (Exception exception) {
        Utils.Trace(exception);
      } finally {
        // Runs on every path once the item was read, including the early returns above.
        if (currentItem != null) {
          OutlookProcessingLogic.ReleaseComObject(currentItem);
        }
      }
    }
    #endregion

    #region Task pane events
    /// <summary>
    /// If the control cannot be read, the pane is left untouched.
    /// </summary>
    private void AddinModule_OnTaskPaneBeforeDestroy(object sender, AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance instance) {
      object instanceControl;
      try {
        instanceControl = instance.Control;
      } catch {
        return;
      }

      Utils.ExecuteAndTraceError(
          () => {
            ADXOlControl control = GetAdxControl(instanceControl, false);
            if (control != null) {
              control.ReleaseControl();
              if (control.ControlHost != null) {
                ((IDisposable)control.ControlHost).Dispose();
                control.ControlHost = null;
              }
            }
          });
    }

    private static ADXOlControl GetAdxControl(object source, bool forceCreate) {
      if (source is ADXOlControl control) {
        return control;
      }

      if (source is IContainsProgressWindowInspector container) {
        return container.GetInspector(forceCreate) as ADXOlControl;
      }

      return null;
    }

    /// <summary>
    /// The IUnknown pointer value serves as the identity key. The reference taken by
    /// GetIUnknownForObject is released at once; only the number is kept.
    /// </summary>
    private static long GetHandleForObject(object wnd) {
      var pUnk = Marshal.GetIUnknownForObject(wnd);
      Marshal.Release(pUnk);
      return pUnk.ToInt64();
    }

    /// <summary>
    /// Keeps the last 10 distinct keys. Repeats are ignored, and the oldest is dropped first.
    /// </summary>
    internal void RegisterInspectorForTaskPane(object inspectorWindow) {
      long key = GetHandleForObject(inspectorWindow);
      if (lastWindowsProcessed.Contains(key)) {
        return;
      }
      Trace.WriteLine(Utils.Format("Registering task pane handle: 0x{0:X}", key));
      this.lastWindowsProcessed.Enqueue(key);

      while (lastWindowsProcessed.Count > 10) {
        lastWindowsProcessed.Dequeue();
      }
    }

    void AddinModule_OnTaskPaneAfterCreate(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance, object control) {
      this.taskPaneCreated = true;
      UpdateTaskPaneInstance(instance);
      RegisterInspectorForTaskPane(instance.Window);

      // The pane starts hidden; InitializeAdxControl shows it again unless its panel visibility is
      // Hidden.
      instance.Visible = false;
      ConnectAndInitializeTaskPane(instance.Control, instance);
    }

    internal void InitializeAdxControl(ADXOlControl control) {
      var host = control.ControlHost as TaskPaneControlHost;
      if (host != null) {
        InitializeAdxControl(control, host.ADXCustomTaskPaneInstance);
      }
    }

    internal void InitializeAdxControl(ADXOlControl control, ADXTaskPane.ADXCustomTaskPaneInstance instance) {
      // This guard makes repeated calls do nothing.
      if (!control.HasInitialized) {
        control.InitControl(true);
        ConnectInspector(instance.Window, GetProgressWindowMode.CreateRegisterOnly);

        if (control.PanelVisibility != PanelVisibilityStates.Hidden) {
          instance.Visible = true;
          RegisterUpdateUiAction(ShowActiveInspectorPane);
        }
      }
    }

    private void ConnectAndInitializeTaskPane(object controlRef, ADXTaskPane.ADXCustomTaskPaneInstance instance) {
      var control = GetAdxControl(controlRef, forceCreate: false);
      if (control != null) {
        if (control.ControlHost == null) {
          control.ControlHost = new TaskPaneControlHost(this, instance);
        }
        InitializeAdxControl(control, instance);
      } else {
        var taskPane = controlRef as OutlookTaskPane;
        if (taskPane != null && taskPane.AdxControlHost == null) {
          taskPane.AdxControlHost = new TaskPaneControlHost(this, instance);
        }
        // A missing HookPaneImmediately setting counts as true.
        var windowMode = settingsProviderFile.CurrentSettings.GetBoolPolicySetting("HookPaneImmediately").GetValueOrDefault(true)
            ? GetProgressWindowMode.CreateRegisterOnly
            : GetProgressWindowMode.NoCreateNoExternalCanRegister;
        ConnectInspector(instance.Window, windowMode);
      }
    }

    private void ShowActiveInspectorPane() {
      Outlook._Inspector inspector = null;
      try {
        if (adxTaskPane != null) {
          inspector = OutlookApp.ActiveInspector();
          if (inspector != null) {
            adxTaskPane[inspector].Visible = true;
          }
        }
      } catch {
      } finally {
        if (inspector != null) {
          OutlookProcessingLogic.ReleaseComObject(inspector);
        }
      }
    }

    /// <summary>
    /// The progress window owns currentItem only when Connect returns true; otherwise the item is
    /// released here.
    /// </summary>
    private bool ConnectInspector(object inspector, GetProgressWindowMode allowExternal) {
      object currentItem;
      IProgressWindowInspector progressWindow = ForceGetProgressWindow(inspector, out currentItem, false, allowExternal);
      if (currentItem != null) {
        bool result = progressWindow != null && progressWindow.Connect(currentItem);
        if (!result) {
          OutlookProcessingLogic.ReleaseComObject(currentItem);
        }

        return result;
      }

      return false;
    }
    #endregion

    #region Outlook events
    /// <summary>
    /// All COMExceptions, and the three exception types below, are marked handled; anything else is
    /// left to the host. Before any task pane exists, a COM error with this code, or one whose
    /// stack passes through CreateCTP, destroys the task pane.
    /// </summary>
    private void AddinModule_OnError(ADXErrorEventArgs e) {
      Utils.Trace(e.ADXError);
      var exception = e.ADXError as COMException;
      if (exception != null) {
        if (!taskPaneCreated) {
          if (exception.ErrorCode == -2147467259) {
            DestroyTaskPane();
          } else {
            var stackTrace = exception.StackTrace;
            if (stackTrace != null && stackTrace.Contains("CreateCTP")) {
              DestroyTaskPane();
            }
          }
        }

        e.Handled = true;
      }

      if (e.ADXError is InvalidComObjectException) {
        e.Handled = true;
      }
      if (e.ADXError is ArgumentOutOfRangeException) {
        e.Handled = true;
      }
      if (e.ADXError is AccessViolationException) {
        e.Handled = true;
      }
    }
    #endregion

    private void AddinModule_AddinFinalize(object sender, EventArgs e) {
      OnFinalize();
    }

    private void OnFinalize() {
      Utils.ShutdownSession();
      MigrationUtils.Instance.CultureChanged -= SharedSettings_CultureChanged;
      MigrationUtils.Instance.SettingsProvider.SettingsUpdated -= OnSharedSettingsUpdated;
      Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture,
          "Disposing {0} hooked inspectors, {1} inline responses", inspectorsHooked.Count, inlineResponses.Count));

      foreach (WindowHookTarget value in inspectorsHooked.Values) {
        value.Dispose();
      }

      inspectorsHooked.Clear();

      foreach (InlineItemContainerInfo info in inlineResponses) {
        info.Dispose();
      }

      inlineResponses.Clear();

      MigrationUtils.Instance.SettingsProvider.SettingsUpdated -= OnSettingsUpdated;
      processingLogic = null;

      // ensure the worker wouldn't be trying to use WCF in the process of shutdown and unload
      uploaderDaemonStartup = null;
      processor = null;

      // Set last. Only ShutdownBegun terminates the agent, so this assignment never does.
      RunningState = RunningStateEnum.Finalized;
    }

    private static void LaunchSetup() {
      MigrationUtils.Instance.DisplayConfigDialog(false);
    }
  }
}
