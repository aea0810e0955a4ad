namespace SelveNor
{
    partial class AddinModule
    {
        #region AddIn Express automatic code
        
        // Required by AddIn Express
        // Do not delete this method
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonGroupIncludeReplacementSignatures = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.imageList32 = new System.Windows.Forms.ImageList(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.adxRibbonTabSendMsg = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroupInclude = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.btnSecureAttachSplit = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.btnSecureAttachSplitMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.btnSecureAttach = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnSecureAttachFolder = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnSecureAttachAll = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnInsertFileRequest = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxSecureSend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnSecureResend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnButtonSetup = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSetupLauncher = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.adxRibbonGroupIncludeReplacement = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonGroupIncludeReplacementAttachFile = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroupIncludeBuiltIn = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.adxMenuBar2003 = new AddinExpress.MSO.ADXOlInspectorMainMenu(this.components);
            this.adxCbAttach = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxSecureAttach = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxSecureFolder = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxSecureAttachAll = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxResendFiles = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCbSend = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.cmdSecureSend = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxRibbonTabMeetings = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroupSecureSend = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonSplitButtonAppointmentAttach = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonSplitButtonMenuAppointmentAttach = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRibbonButtonAppointmentAttach = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonAppointmentFolder = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonAppointmentAttachAll = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxMeetingInsertFileRequest = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonAppointmentSecureSend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonAppointmentResend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxMeetingSetup = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSetupLauncherFromApp = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.ribbonCmdAttachOnInspector = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.openFileDialogReplaceOpen = new System.Windows.Forms.OpenFileDialog();
            this.adxRibbonTabInlineResponse = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroupInlineResponse = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonSplitButtonInlineResponse = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenuInlineResponse = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxInlineResponseAttach = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxInlineResponseAttachFolder = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxInlineResponseAttachAll = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxInlineResponseInsertFileRequest = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxInlineResponseSecureSend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxInlineResponseResend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxInlineResponseSetup = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSetupLauncherFromInlineResponse = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.ribbonCmdAttachOnInlineResponse = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.tmrUpdateUI = new System.Windows.Forms.Timer(this.components);
            this.adxTaskPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.adxRibbonButtonSetupLauncherFromInlineResponse = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.timerWatchForInspector = new System.Windows.Forms.Timer(this.components);
            this.adxRibbonCommandBrowseToAttachOnInspector = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.adxKeyboardShortcutPasteCtrlV = new AddinExpress.MSO.ADXKeyboardShortcut(this.components);
            this.adxRibbonCommandPaste = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.adxKeyboardShortcutPasteShiftIns = new AddinExpress.MSO.ADXKeyboardShortcut(this.components);
            this.tmrRefreshRibbon = new System.Windows.Forms.Timer(this.components);
            // 
            // adxRibbonGroupIncludeReplacementSignatures
            // 
            this.adxRibbonGroupIncludeReplacementSignatures.Id = "adxRibbonMenu_7570f446ae01482c8e5c01c83be24b49";
            this.adxRibbonGroupIncludeReplacementSignatures.IdMso = "SignatureInsertMenu";
            this.adxRibbonGroupIncludeReplacementSignatures.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupIncludeReplacementSignatures.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.adxRibbonGroupIncludeReplacementSignatures.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            // 
            // imageList32
            // 
            this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
            this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32.Images.SetKeyName(0, "secure_attach2.png");
            this.imageList32.Images.SetKeyName(1, "paper_plane_32.png");
            this.imageList32.Images.SetKeyName(2, "security_agent.ico");
            this.imageList32.Images.SetKeyName(3, "cabinet_open.ico");
            this.imageList32.Images.SetKeyName(4, "gears.png");
            this.imageList32.Images.SetKeyName(5, "request");
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookEvents_ItemSend);
            this.adxOutlookEvents.Quit += new System.EventHandler(this.adxOutlookEvents_Quit);
            this.adxOutlookEvents.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorActivate);
            this.adxOutlookEvents.InspectorDeactivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorDeactivate);
            this.adxOutlookEvents.InspectorClose += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorClose);
            this.adxOutlookEvents.ExplorerActivate += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerActivate);
            this.adxOutlookEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerSelectionChange);
            this.adxOutlookEvents.AutoDiscoverComplete += new System.EventHandler(this.adxOutlookEvents_AutoDiscoverComplete);
            this.adxOutlookEvents.SyncEnd += new AddinExpress.MSO.ADXOlSyncObjectEnd_EventHandler(this.adxOutlookEvents_SyncEnd);
            this.adxOutlookEvents.ExplorerInlineResponse += new AddinExpress.MSO.ADXOlExplorerInlineResponse_EventHandler(this.adxOutlookEvents_ExplorerInlineResponse);
            this.adxOutlookEvents.ExplorerInlineResponseClose += new System.EventHandler(this.adxOutlookEvents_ExplorerInlineResponseClose);
            // 
            // adxRibbonTabSendMsg
            // 
            this.adxRibbonTabSendMsg.Controls.Add(this.adxRibbonGroupInclude);
            this.adxRibbonTabSendMsg.Controls.Add(this.adxRibbonGroupIncludeReplacement);
            this.adxRibbonTabSendMsg.Controls.Add(this.adxRibbonGroupIncludeBuiltIn);
            this.adxRibbonTabSendMsg.Id = "TabNewMailMessage_73117ecdf1c34da5829f8bc7a17b75d2";
            this.adxRibbonTabSendMsg.IdMso = "TabNewMailMessage";
            this.adxRibbonTabSendMsg.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            // 
            // adxRibbonGroupInclude
            // 
            this.adxRibbonGroupInclude.Controls.Add(this.btnSecureAttachSplit);
            this.adxRibbonGroupInclude.Controls.Add(this.adxRibbonSetupLauncher);
            this.adxRibbonGroupInclude.Id = "SelveNor_SendMessage_Group";
            this.adxRibbonGroupInclude.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupInclude.InsertAfterIdMso = "GroupInclude";
            this.adxRibbonGroupInclude.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            // 
            // btnSecureAttachSplit
            // 
            this.btnSecureAttachSplit.Controls.Add(this.btnSecureAttachSplitMenu);
            this.btnSecureAttachSplit.Id = "SelveNor_button_Split";
            this.btnSecureAttachSplit.Image = 0;
            this.btnSecureAttachSplit.ImageList = this.imageList32;
            this.btnSecureAttachSplit.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSecureAttachSplit.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnSecureAttachSplit.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.btnSecureAttachSplit.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // btnSecureAttachSplitMenu
            // 
            this.btnSecureAttachSplitMenu.Controls.Add(this.btnSecureAttach);
            this.btnSecureAttachSplitMenu.Controls.Add(this.btnSecureAttachFolder);
            this.btnSecureAttachSplitMenu.Controls.Add(this.btnSecureAttachAll);
            this.btnSecureAttachSplitMenu.Controls.Add(this.btnInsertFileRequest);
            this.btnSecureAttachSplitMenu.Controls.Add(this.adxSecureSend);
            this.btnSecureAttachSplitMenu.Controls.Add(this.btnSecureResend);
            this.btnSecureAttachSplitMenu.Controls.Add(this.btnButtonSetup);
            this.btnSecureAttachSplitMenu.Id = "SelveNor_button_SplitMenu";
            this.btnSecureAttachSplitMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSecureAttachSplitMenu.ItemSize = AddinExpress.MSO.ADXRibbonXItemSize.ADXRibbonXItemSizeLarge;
            this.btnSecureAttachSplitMenu.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnSecureAttachSplitMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            // 
            // btnSecureAttach
            // 
            this.btnSecureAttach.Id = "SelveNor_button_OptionAttach";
            this.btnSecureAttach.Image = 0;
            this.btnSecureAttach.ImageList = this.imageList32;
            this.btnSecureAttach.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSecureAttach.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnSecureAttach.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // btnSecureAttachFolder
            // 
            this.btnSecureAttachFolder.Id = "SelveNor_button_OptionAttachFolder";
            this.btnSecureAttachFolder.Image = 1;
            this.btnSecureAttachFolder.ImageList = this.imageList32;
            this.btnSecureAttachFolder.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSecureAttachFolder.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnSecureAttachFolder.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.btnSecureAttachFolder.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // btnSecureAttachAll
            // 
            this.btnSecureAttachAll.Id = "SelveNor_button_OptionAttachAll";
            this.btnSecureAttachAll.ImageMso = "CopyAttach";
            this.btnSecureAttachAll.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSecureAttachAll.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnSecureAttachAll.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // btnInsertFileRequest
            // 
            this.btnInsertFileRequest.Id = "SelveNor_button_OptionFileRequest";
            this.btnInsertFileRequest.Image = 5;
            this.btnInsertFileRequest.ImageList = this.imageList32;
            this.btnInsertFileRequest.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnInsertFileRequest.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnInsertFileRequest.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxSecureSend
            // 
            this.adxSecureSend.Id = "SelveNor_button_OptionPrivateMessage";
            this.adxSecureSend.Image = 2;
            this.adxSecureSend.ImageList = this.imageList32;
            this.adxSecureSend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxSecureSend.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.adxSecureSend.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxSecureSend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // btnSecureResend
            // 
            this.btnSecureResend.Id = "SelveNor_button_OptionResend";
            this.btnSecureResend.Image = 3;
            this.btnSecureResend.ImageList = this.imageList32;
            this.btnSecureResend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSecureResend.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnSecureResend.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.btnSecureResend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // btnButtonSetup
            // 
            this.btnButtonSetup.Id = "SelveNor_button_OptionSetup2";
            this.btnButtonSetup.Image = 4;
            this.btnButtonSetup.ImageList = this.imageList32;
            this.btnButtonSetup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnButtonSetup.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.btnButtonSetup.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonSetupLauncher
            // 
            this.adxRibbonSetupLauncher.Id = "SelveNor_compose_OptionSetup";
            this.adxRibbonSetupLauncher.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.adxRibbonSetupLauncher.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonGroupIncludeReplacement
            // 
            this.adxRibbonGroupIncludeReplacement.AutoScale = true;
            this.adxRibbonGroupIncludeReplacement.Caption = "Include";
            this.adxRibbonGroupIncludeReplacement.Controls.Add(this.adxRibbonGroupIncludeReplacementAttachFile);
            this.adxRibbonGroupIncludeReplacement.Controls.Add(this.adxRibbonGroupIncludeReplacementSignatures);
            this.adxRibbonGroupIncludeReplacement.Id = "adxRibbonGroup_8870c261fec747d4ae9f09612d9e296c";
            this.adxRibbonGroupIncludeReplacement.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupIncludeReplacement.InsertBeforeIdMso = "GroupIncludeMainTab";
            this.adxRibbonGroupIncludeReplacement.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.adxRibbonGroupIncludeReplacement.Visible = false;
            // 
            // adxRibbonGroupIncludeReplacementAttachFile
            // 
            this.adxRibbonGroupIncludeReplacementAttachFile.Caption = "Attach File";
            this.adxRibbonGroupIncludeReplacementAttachFile.Id = "adxRibbonButton_1d66ab2a53084ec68bc2e2f4f68eb0de";
            this.adxRibbonGroupIncludeReplacementAttachFile.ImageMso = "AttachFile";
            this.adxRibbonGroupIncludeReplacementAttachFile.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupIncludeReplacementAttachFile.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            this.adxRibbonGroupIncludeReplacementAttachFile.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonGroupIncludeReplacementAttachFile.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonAttachFile_OnClick);
            // 
            // adxRibbonGroupIncludeBuiltIn
            // 
            this.adxRibbonGroupIncludeBuiltIn.Id = "adxRibbonGroup_774c4162e8d34657aaf5b476b8a1a7b2";
            this.adxRibbonGroupIncludeBuiltIn.IdMso = "GroupIncludeMainTab";
            this.adxRibbonGroupIncludeBuiltIn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupIncludeBuiltIn.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)));
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "secure_download.png");
            this.imageList16.Images.SetKeyName(1, "paper_plane.png");
            this.imageList16.Images.SetKeyName(2, "security_agent.ico");
            this.imageList16.Images.SetKeyName(3, "cabinet_open.ico");
            // 
            // adxMenuBar2003
            // 
            this.adxMenuBar2003.CommandBarName = "Menu Bar";
            this.adxMenuBar2003.CommandBarTag = "eae9bc31-72fa-46bf-aa3f-877931469054";
            this.adxMenuBar2003.Controls.Add(this.adxCbAttach);
            this.adxMenuBar2003.Controls.Add(this.adxCbSend);
            this.adxMenuBar2003.Temporary = true;
            this.adxMenuBar2003.UpdateCounter = 129;
            // 
            // adxCbAttach
            // 
            this.adxCbAttach.Controls.Add(this.adxSecureAttach);
            this.adxCbAttach.Controls.Add(this.adxSecureFolder);
            this.adxCbAttach.Controls.Add(this.adxSecureAttachAll);
            this.adxCbAttach.Controls.Add(this.adxResendFiles);
            this.adxCbAttach.ControlTag = "c1b8aa22-4315-4a4e-8ef8-fd7e9caef3e7";
            this.adxCbAttach.Id = 30005;
            this.adxCbAttach.Temporary = true;
            this.adxCbAttach.UpdateCounter = 119;
            // 
            // adxSecureAttach
            // 
            this.adxSecureAttach.Before = 2;
            this.adxSecureAttach.ControlTag = "fc8003e5-c199-4d0f-a36f-1ca9011d3413";
            this.adxSecureAttach.Image = 0;
            this.adxSecureAttach.ImageList = this.imageList16;
            this.adxSecureAttach.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxSecureAttach.Style = AddinExpress.MSO.ADXMsoButtonStyle.ADXMsoButtonIconAndCaption;
            this.adxSecureAttach.Temporary = true;
            this.adxSecureAttach.UpdateCounter = 133;
            this.adxSecureAttach.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxSecureAttach_Click);
            // 
            // adxSecureFolder
            // 
            this.adxSecureFolder.ControlTag = "b347a61b-4c08-4ebc-a097-100e7e243ff0";
            this.adxSecureFolder.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxSecureFolder.Temporary = true;
            this.adxSecureFolder.UpdateCounter = 123;
            this.adxSecureFolder.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxSecureFolder_Click);
            // 
            // adxSecureAttachAll
            // 
            this.adxSecureAttachAll.ControlTag = "10beae15-d6e4-4b0d-bfd8-5216fb7e8212";
            this.adxSecureAttachAll.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxSecureAttachAll.Temporary = true;
            this.adxSecureAttachAll.UpdateCounter = 2;
            // 
            // adxResendFiles
            // 
            this.adxResendFiles.ControlTag = "2a42845f-daae-412a-96a8-e427e2dc8670";
            this.adxResendFiles.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxResendFiles.Temporary = true;
            this.adxResendFiles.UpdateCounter = 101;
            this.adxResendFiles.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxResendFiles_Click);
            // 
            // adxCbSend
            // 
            this.adxCbSend.Controls.Add(this.cmdSecureSend);
            this.adxCbSend.ControlTag = "e623a02d-79aa-4422-9caf-82080badc31e";
            this.adxCbSend.Id = 30002;
            this.adxCbSend.Temporary = true;
            this.adxCbSend.UpdateCounter = 119;
            // 
            // cmdSecureSend
            // 
            this.cmdSecureSend.AfterID = 3037;
            this.cmdSecureSend.Caption = "Secure Email";
            this.cmdSecureSend.ControlTag = "18cb6b7c-5367-4054-a28b-9a41ab90edec";
            this.cmdSecureSend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.cmdSecureSend.Temporary = true;
            this.cmdSecureSend.UpdateCounter = 124;
            this.cmdSecureSend.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.cmdSecureSend_Click);
            // 
            // adxRibbonTabMeetings
            // 
            this.adxRibbonTabMeetings.Controls.Add(this.adxRibbonGroupSecureSend);
            this.adxRibbonTabMeetings.Id = "TabAppointment_73117ecdf1c34da5829f8bc7a17b75d2";
            this.adxRibbonTabMeetings.IdMso = "TabAppointment";
            this.adxRibbonTabMeetings.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            // 
            // adxRibbonGroupSecureSend
            // 
            this.adxRibbonGroupSecureSend.Controls.Add(this.adxRibbonSplitButtonAppointmentAttach);
            this.adxRibbonGroupSecureSend.Controls.Add(this.adxRibbonSetupLauncherFromApp);
            this.adxRibbonGroupSecureSend.Id = "SelveNor_SendMeeting_Group";
            this.adxRibbonGroupSecureSend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupSecureSend.InsertAfterId = "GroupInclude";
            this.adxRibbonGroupSecureSend.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonGroupSecureSend.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRibbonGroupSecureSend_PropertyChanging);
            // 
            // adxRibbonSplitButtonAppointmentAttach
            // 
            this.adxRibbonSplitButtonAppointmentAttach.Controls.Add(this.adxRibbonSplitButtonMenuAppointmentAttach);
            this.adxRibbonSplitButtonAppointmentAttach.Id = "SelveNor_button_appt_Split";
            this.adxRibbonSplitButtonAppointmentAttach.Image = 0;
            this.adxRibbonSplitButtonAppointmentAttach.ImageList = this.imageList32;
            this.adxRibbonSplitButtonAppointmentAttach.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonSplitButtonAppointmentAttach.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonSplitButtonAppointmentAttach.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonSplitButtonAppointmentAttach.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonSplitButtonMenuAppointmentAttach
            // 
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxRibbonButtonAppointmentAttach);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxRibbonButtonAppointmentFolder);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxRibbonButtonAppointmentAttachAll);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxMeetingInsertFileRequest);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxRibbonButtonAppointmentSecureSend);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxRibbonButtonAppointmentResend);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Controls.Add(this.adxMeetingSetup);
            this.adxRibbonSplitButtonMenuAppointmentAttach.Id = "SelveNor_button_appt_SplitMenu";
            this.adxRibbonSplitButtonMenuAppointmentAttach.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonSplitButtonMenuAppointmentAttach.ItemSize = AddinExpress.MSO.ADXRibbonXItemSize.ADXRibbonXItemSizeLarge;
            this.adxRibbonSplitButtonMenuAppointmentAttach.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonSplitButtonMenuAppointmentAttach.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            // 
            // adxRibbonButtonAppointmentAttach
            // 
            this.adxRibbonButtonAppointmentAttach.Id = "SelveNor_button_appt_OptionAttach";
            this.adxRibbonButtonAppointmentAttach.Image = 0;
            this.adxRibbonButtonAppointmentAttach.ImageList = this.imageList32;
            this.adxRibbonButtonAppointmentAttach.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAppointmentAttach.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonButtonAppointmentAttach.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonButtonAppointmentAttach.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonButtonAppointmentFolder
            // 
            this.adxRibbonButtonAppointmentFolder.Id = "SelveNor_button_appt_OptionAttachFolder";
            this.adxRibbonButtonAppointmentFolder.Image = 1;
            this.adxRibbonButtonAppointmentFolder.ImageList = this.imageList32;
            this.adxRibbonButtonAppointmentFolder.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAppointmentFolder.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonButtonAppointmentFolder.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonButtonAppointmentFolder.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonButtonAppointmentAttachAll
            // 
            this.adxRibbonButtonAppointmentAttachAll.Id = "SelveNor_button_appt_OptionAttachAll";
            this.adxRibbonButtonAppointmentAttachAll.ImageMso = "CopyAttach";
            this.adxRibbonButtonAppointmentAttachAll.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAppointmentAttachAll.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonButtonAppointmentAttachAll.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxMeetingInsertFileRequest
            // 
            this.adxMeetingInsertFileRequest.Id = "SelveNor_button_appt_OptionFileRequest";
            this.adxMeetingInsertFileRequest.Image = 5;
            this.adxMeetingInsertFileRequest.ImageList = this.imageList32;
            this.adxMeetingInsertFileRequest.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMeetingInsertFileRequest.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxMeetingInsertFileRequest.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonButtonAppointmentSecureSend
            // 
            this.adxRibbonButtonAppointmentSecureSend.Id = "SelveNor_button_appt_OptionPrivateMessage";
            this.adxRibbonButtonAppointmentSecureSend.Image = 2;
            this.adxRibbonButtonAppointmentSecureSend.ImageList = this.imageList32;
            this.adxRibbonButtonAppointmentSecureSend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAppointmentSecureSend.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonButtonAppointmentSecureSend.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonButtonAppointmentSecureSend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonButtonAppointmentResend
            // 
            this.adxRibbonButtonAppointmentResend.Id = "SelveNor_button_appt_OptionResend";
            this.adxRibbonButtonAppointmentResend.Image = 3;
            this.adxRibbonButtonAppointmentResend.ImageList = this.imageList32;
            this.adxRibbonButtonAppointmentResend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAppointmentResend.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonButtonAppointmentResend.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonButtonAppointmentResend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxMeetingSetup
            // 
            this.adxMeetingSetup.Id = "SelveNor_button_meeting_OptionSetup2";
            this.adxMeetingSetup.Image = 4;
            this.adxMeetingSetup.ImageList = this.imageList32;
            this.adxMeetingSetup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxMeetingSetup.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxMeetingSetup.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonSetupLauncherFromApp
            // 
            this.adxRibbonSetupLauncherFromApp.Id = "SelveNor_meeting_OptionSetup";
            this.adxRibbonSetupLauncherFromApp.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_Meetings;
            this.adxRibbonSetupLauncherFromApp.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // ribbonCmdAttachOnInspector
            // 
            this.ribbonCmdAttachOnInspector.Id = "adxRibbonCommand_a7dda6f1d6d844688cfb60cd952687ff";
            this.ribbonCmdAttachOnInspector.IdMso = "AttachFile";
            this.ribbonCmdAttachOnInspector.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)
                        | AddinExpress.MSO.ADXRibbons.Ribbon_Meetings)));
            this.ribbonCmdAttachOnInspector.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.ribbonCmdAttach_OnAction);
            // 
            // openFileDialogReplaceOpen
            // 
            this.openFileDialogReplaceOpen.Filter = resources.GetString("openFileDialogReplaceOpen.Filter");
            this.openFileDialogReplaceOpen.Multiselect = true;
            this.openFileDialogReplaceOpen.Title = "Insert file";
            // 
            // adxRibbonTabInlineResponse
            // 
            this.adxRibbonTabInlineResponse.Context = "Context.TabComposeTools";
            this.adxRibbonTabInlineResponse.Controls.Add(this.adxRibbonGroupInlineResponse);
            this.adxRibbonTabInlineResponse.Id = "xTabNewMailMessage_73117ecdf1c34da5829f8bc7a17b75d2";
            this.adxRibbonTabInlineResponse.IdMso = "TabMessage";
            this.adxRibbonTabInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            // 
            // adxRibbonGroupInlineResponse
            // 
            this.adxRibbonGroupInlineResponse.Controls.Add(this.adxRibbonSplitButtonInlineResponse);
            this.adxRibbonGroupInlineResponse.Controls.Add(this.adxRibbonSetupLauncherFromInlineResponse);
            this.adxRibbonGroupInlineResponse.Id = "SelveNor_InlineResponse_Group";
            this.adxRibbonGroupInlineResponse.Image = 0;
            this.adxRibbonGroupInlineResponse.ImageList = this.imageList32;
            this.adxRibbonGroupInlineResponse.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupInlineResponse.InsertAfterIdMso = "GroupIncludeMainTab";
            this.adxRibbonGroupInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            // 
            // adxRibbonSplitButtonInlineResponse
            // 
            this.adxRibbonSplitButtonInlineResponse.Controls.Add(this.adxRibbonMenuInlineResponse);
            this.adxRibbonSplitButtonInlineResponse.Id = "SelveNor_button_SplitExplorer";
            this.adxRibbonSplitButtonInlineResponse.Image = 0;
            this.adxRibbonSplitButtonInlineResponse.ImageList = this.imageList32;
            this.adxRibbonSplitButtonInlineResponse.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonSplitButtonInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxRibbonSplitButtonInlineResponse.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            this.adxRibbonSplitButtonInlineResponse.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonMenuInlineResponse
            // 
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseAttach);
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseAttachFolder);
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseAttachAll);
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseInsertFileRequest);
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseSecureSend);
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseResend);
            this.adxRibbonMenuInlineResponse.Controls.Add(this.adxInlineResponseSetup);
            this.adxRibbonMenuInlineResponse.Id = "SelveNor_button_SplitExplorerMenu";
            this.adxRibbonMenuInlineResponse.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenuInlineResponse.ItemSize = AddinExpress.MSO.ADXRibbonXItemSize.ADXRibbonXItemSizeLarge;
            this.adxRibbonMenuInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            // 
            // adxInlineResponseAttach
            // 
            this.adxInlineResponseAttach.Id = "SelveNor_button_inline_OptionAttach";
            this.adxInlineResponseAttach.Image = 0;
            this.adxInlineResponseAttach.ImageList = this.imageList32;
            this.adxInlineResponseAttach.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseAttach.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseAttach.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxInlineResponseAttachFolder
            // 
            this.adxInlineResponseAttachFolder.Id = "SelveNor_button_inline_OptionAttachFolder";
            this.adxInlineResponseAttachFolder.Image = 1;
            this.adxInlineResponseAttachFolder.ImageList = this.imageList32;
            this.adxInlineResponseAttachFolder.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseAttachFolder.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseAttachFolder.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxInlineResponseAttachAll
            // 
            this.adxInlineResponseAttachAll.Id = "SelveNor_button_inline_OptionAttachAll";
            this.adxInlineResponseAttachAll.ImageMso = "CopyAttach";
            this.adxInlineResponseAttachAll.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseAttachAll.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseAttachAll.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxInlineResponseInsertFileRequest
            // 
            this.adxInlineResponseInsertFileRequest.Id = "SelveNor_button_inline_OptionFileRequest";
            this.adxInlineResponseInsertFileRequest.Image = 5;
            this.adxInlineResponseInsertFileRequest.ImageList = this.imageList32;
            this.adxInlineResponseInsertFileRequest.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseInsertFileRequest.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseInsertFileRequest.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxInlineResponseSecureSend
            // 
            this.adxInlineResponseSecureSend.Id = "SelveNor_button_inline_OptionPrivateMessage";
            this.adxInlineResponseSecureSend.Image = 2;
            this.adxInlineResponseSecureSend.ImageList = this.imageList32;
            this.adxInlineResponseSecureSend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseSecureSend.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseSecureSend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxInlineResponseResend
            // 
            this.adxInlineResponseResend.Id = "SelveNor_button_inline_OptionResend";
            this.adxInlineResponseResend.Image = 3;
            this.adxInlineResponseResend.ImageList = this.imageList32;
            this.adxInlineResponseResend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseResend.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseResend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxInlineResponseSetup
            // 
            this.adxInlineResponseSetup.Id = "SelveNor_button_inline_OptionSetup2";
            this.adxInlineResponseSetup.Image = 4;
            this.adxInlineResponseSetup.ImageList = this.imageList32;
            this.adxInlineResponseSetup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxInlineResponseSetup.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxInlineResponseSetup.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // adxRibbonSetupLauncherFromInlineResponse
            // 
            this.adxRibbonSetupLauncherFromInlineResponse.Id = "SelveNor_inline_OptionSetup";
            this.adxRibbonSetupLauncherFromInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxRibbonSetupLauncherFromInlineResponse.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConfigurableRibbonClick_OnClick);
            // 
            // ribbonCmdAttachOnInlineResponse
            // 
            this.ribbonCmdAttachOnInlineResponse.Id = "xx_a7dda6f1d6d844688cfb60cd952687ff";
            this.ribbonCmdAttachOnInlineResponse.IdMso = "AttachFile";
            this.ribbonCmdAttachOnInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.ribbonCmdAttachOnInlineResponse.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.ribbonCmdAttachOnInlineResponse_OnAction);
            // 
            // tmrUpdateUI
            // 
            this.tmrUpdateUI.Tick += new System.EventHandler(this.tmrUpdateUI_Tick);
            // 
            // adxTaskPane
            // 
            this.adxTaskPane.ControlProgID = "SelveNor.OutlookTaskPane";
            this.adxTaskPane.DockPosition = AddinExpress.MSO.ADXCTPDockPosition.ADXCTPDockPositionTop;
            this.adxTaskPane.OutlookWindows = AddinExpress.MSO.ADXCTPOutlookWindow.ADXCTPOutlookWindow_MainWindow;
            this.adxTaskPane.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxTaskPane.Title = "SelveNor Transfer Panel";
            this.adxTaskPane.Visible = false;
            // 
            // adxRibbonButtonSetupLauncherFromInlineResponse
            // 
            this.adxRibbonButtonSetupLauncherFromInlineResponse.Id = "SelveNor_button_OptionSetup";
            this.adxRibbonButtonSetupLauncherFromInlineResponse.Image = 4;
            this.adxRibbonButtonSetupLauncherFromInlineResponse.ImageList = this.imageList32;
            this.adxRibbonButtonSetupLauncherFromInlineResponse.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonSetupLauncherFromInlineResponse.Ribbons = AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse;
            this.adxRibbonButtonSetupLauncherFromInlineResponse.Size = AddinExpress.MSO.ADXRibbonXControlSize.ADXRibbonXControlSizeLarge;
            // 
            // timerWatchForInspector
            // 
            this.timerWatchForInspector.Interval = 1000;
            this.timerWatchForInspector.Tick += new System.EventHandler(this.timerWatchForInspector_Tick);
            // 
            // adxRibbonCommandBrowseToAttachOnInspector
            // 
            this.adxRibbonCommandBrowseToAttachOnInspector.Id = "adxRibbonCommand_a7dda6f1d6d844688cfb60cd952687ffXX";
            this.adxRibbonCommandBrowseToAttachOnInspector.IdMso = "BrowseToAttach";
            this.adxRibbonCommandBrowseToAttachOnInspector.Ribbons = ((AddinExpress.MSO.ADXRibbons)((((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)
                        | AddinExpress.MSO.ADXRibbons.Ribbon_Meetings)
                        | AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse)));
            this.adxRibbonCommandBrowseToAttachOnInspector.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.adxRibbonCommandBrowseToAttachOnInspector_OnAction);
            // 
            // adxKeyboardShortcutPasteCtrlV
            // 
            this.adxKeyboardShortcutPasteCtrlV.ShortcutText = "Ctrl+V";
            this.adxKeyboardShortcutPasteCtrlV.Action += new AddinExpress.MSO.ADXAction_EventHandler(this.adxKeyboardShortcutPasteCtrlV_Action);
            // 
            // adxRibbonCommandPaste
            // 
            this.adxRibbonCommandPaste.Id = "adxRibbonCommand_26cace815bfa466a842fd4631183426d";
            this.adxRibbonCommandPaste.IdMso = "Paste";
            this.adxRibbonCommandPaste.Ribbons = ((AddinExpress.MSO.ADXRibbons)((((AddinExpress.MSO.ADXRibbons.Ribbon_SendMessages | AddinExpress.MSO.ADXRibbons.Ribbon_SendMeetings)
                        | ((AddinExpress.MSO.ADXRibbons)4096L))
                        | AddinExpress.MSO.ADXRibbons.Ribbon_InlineResponse)));
            this.adxRibbonCommandPaste.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.adxRibbonCommandPaste_OnAction);
            // 
            // adxKeyboardShortcutPasteShiftIns
            // 
            this.adxKeyboardShortcutPasteShiftIns.ShortcutText = "Shift+INSERT";
            this.adxKeyboardShortcutPasteShiftIns.Action += new AddinExpress.MSO.ADXAction_EventHandler(this.adxKeyboardShortcutPasteShiftIns_Action);
            // 
            // tmrRefreshRibbon
            // 
            this.tmrRefreshRibbon.Enabled = true;
            this.tmrRefreshRibbon.Interval = 60000;
            this.tmrRefreshRibbon.Tick += new System.EventHandler(this.tmrRefreshRibbon_Tick);
            // 
            // AddinModule
            // 
            this.AddinName = "SelveNor Outlook Plugin";
            this.Description = "SelveNor plugin for Microsoft Outlook";
            this.DisplayAlerts = false;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.TaskPanes.Add(this.adxTaskPane);
            this.UnmanagedHooks = true;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.OnError += new AddinExpress.MSO.ADXError_EventHandler(this.AddinModule_OnError);
            this.OnTaskPaneBeforeCreate += new AddinExpress.MSO.ADXTaskPaneBeforeCreate_EventHandler(this.AddinModule_OnTaskPaneBeforeCreate);
            this.OnTaskPaneAfterCreate += new AddinExpress.MSO.ADXTaskPaneAfterCreate_EventHandler(this.AddinModule_OnTaskPaneAfterCreate);
            this.OnTaskPaneBeforeShow += new AddinExpress.MSO.ADXTaskPaneBeforeShow_EventHandler(this.AddinModule_OnTaskPaneBeforeShow);
            this.OnTaskPaneAfterShow += new AddinExpress.MSO.ADXTaskPaneAfterShow_EventHandler(this.AddinModule_OnTaskPaneAfterShow);
            this.OnTaskPaneBeforeDestroy += new AddinExpress.MSO.ADXTaskPaneBeforeDestroy_EventHandler(this.AddinModule_OnTaskPaneBeforeDestroy);
            this.OnRibbonBeforeLoad += new AddinExpress.MSO.ADXRibbonBeforeLoad_EventHandler(this.AddinModule_OnRibbonBeforeLoad);
            this.OnRibbonLoaded += new AddinExpress.MSO.ADXRibbonLoaded_EventHandler(this.AddinModule_OnRibbonLoaded);

        }
        #endregion

        private AddinExpress.MSO.ADXRibbonMenu adxRibbonGroupIncludeReplacementSignatures;
        private System.Windows.Forms.ImageList imageList32;
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTabSendMsg;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupInclude;
        private AddinExpress.MSO.ADXRibbonSplitButton btnSecureAttachSplit;
        private AddinExpress.MSO.ADXRibbonMenu btnSecureAttachSplitMenu;
        private AddinExpress.MSO.ADXRibbonButton btnSecureAttach;
        private AddinExpress.MSO.ADXRibbonButton btnSecureAttachFolder;
        private AddinExpress.MSO.ADXRibbonButton btnSecureAttachAll;
        private AddinExpress.MSO.ADXRibbonButton btnInsertFileRequest;
        private AddinExpress.MSO.ADXRibbonButton adxSecureSend;
        private AddinExpress.MSO.ADXRibbonButton btnSecureResend;
        private AddinExpress.MSO.ADXRibbonButton btnButtonSetup;
        private AddinExpress.MSO.ADXRibbonDialogBoxLauncher adxRibbonSetupLauncher;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupIncludeReplacement;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonGroupIncludeReplacementAttachFile;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupIncludeBuiltIn;
        private System.Windows.Forms.ImageList imageList16;
        private AddinExpress.MSO.ADXOlInspectorMainMenu adxMenuBar2003;
        private AddinExpress.MSO.ADXCommandBarPopup adxCbAttach;
        private AddinExpress.MSO.ADXCommandBarButton adxSecureAttach;
        private AddinExpress.MSO.ADXCommandBarButton adxSecureFolder;
        private AddinExpress.MSO.ADXCommandBarButton adxSecureAttachAll;
        private AddinExpress.MSO.ADXCommandBarButton adxResendFiles;
        private AddinExpress.MSO.ADXCommandBarPopup adxCbSend;
        private AddinExpress.MSO.ADXCommandBarButton cmdSecureSend;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTabMeetings;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupSecureSend;
        private AddinExpress.MSO.ADXRibbonSplitButton adxRibbonSplitButtonAppointmentAttach;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonSplitButtonMenuAppointmentAttach;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAppointmentAttach;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAppointmentFolder;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAppointmentAttachAll;
        private AddinExpress.MSO.ADXRibbonButton adxMeetingInsertFileRequest;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAppointmentSecureSend;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAppointmentResend;
        private AddinExpress.MSO.ADXRibbonButton adxMeetingSetup;
        private AddinExpress.MSO.ADXRibbonDialogBoxLauncher adxRibbonSetupLauncherFromApp;
        private AddinExpress.MSO.ADXRibbonCommand ribbonCmdAttachOnInspector;
        private System.Windows.Forms.OpenFileDialog openFileDialogReplaceOpen;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTabInlineResponse;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupInlineResponse;
        private AddinExpress.MSO.ADXRibbonSplitButton adxRibbonSplitButtonInlineResponse;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonMenuInlineResponse;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseAttach;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseAttachFolder;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseAttachAll;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseInsertFileRequest;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseSecureSend;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseResend;
        private AddinExpress.MSO.ADXRibbonButton adxInlineResponseSetup;
        private AddinExpress.MSO.ADXRibbonDialogBoxLauncher adxRibbonSetupLauncherFromInlineResponse;
        private AddinExpress.MSO.ADXRibbonCommand ribbonCmdAttachOnInlineResponse;
        private System.Windows.Forms.Timer tmrUpdateUI;
        private AddinExpress.MSO.ADXTaskPane adxTaskPane;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonSetupLauncherFromInlineResponse;
        private System.Windows.Forms.Timer timerWatchForInspector;
        private AddinExpress.MSO.ADXRibbonCommand adxRibbonCommandBrowseToAttachOnInspector;
        private AddinExpress.MSO.ADXKeyboardShortcut adxKeyboardShortcutPasteCtrlV;
        private AddinExpress.MSO.ADXRibbonCommand adxRibbonCommandPaste;
        private AddinExpress.MSO.ADXKeyboardShortcut adxKeyboardShortcutPasteShiftIns;
        private System.Windows.Forms.Timer tmrRefreshRibbon;
    }
}
