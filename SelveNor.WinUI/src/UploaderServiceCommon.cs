/*
 * Hosts an upload queue behind the WCF IUploaderService contract and helps a client find or start
 * an agent process that already serves that contract. UploaderServiceCommon creates and owns one
 * UploadQueueLogic and passes most contract calls straight to it. AttachToUploadingService cycles
 * through connection strategies until a compatible agent answers or the timeout runs out.
 * CreateServiceHost wraps an instance in a ServiceHost with one endpoint per configured base
 * address and installs ServiceErrorHandler, which turns non-fault exceptions into ApplicationFault
 * messages for clients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Microsoft.Win32;
using SelveNor.WCF;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    /// <summary>
    /// One shared instance serves all calls, one call at a time; with UseSynchronizationContext,
    /// calls run on the synchronization context present when the host opens, such as a UI thread.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = true)]
    public class UploaderServiceCommon : IUploaderService, IDisposable
    {
        /// <summary>
        /// Shared by all instances; supplies the localized text for the incompatible-agent error.
        /// </summary>
        private static readonly ILocalization resourceLocalization = LocalizationFactory.Instance.GetLocalization(typeof(Properties.Resources));
        /// <summary>
        /// Created in the constructor and released by Dispose(true); every queue operation of this
        /// class goes through it.
        /// </summary>
        private readonly UploadQueueLogic queueLogic;

        private delegate void Action();


        public UploadQueueLogic Logic
        {
            get { return queueLogic; }
        }

        public void CancelUpload(Guid[] elementIds)
        {
            queueLogic.CancelItems(elementIds);
        }

        #region IUploaderService Members

        /// <summary>
        /// Both arguments are ignored; the reply is this process's own version, which the caller
        /// checks for compatibility, as AttachToUploadingService does.
        /// </summary>
        public string VerifyVersion(string clientVersion, string parameters)
        {
            return Utils.EnvironmentInfo.AppVersion.ToString();
        }

        public void TerminateAgent()
        {
            // Only the standalone application exits; otherwise the call has no effect. Exit runs
            // on the UI thread; there, under Mono, an open dialog's loop takes Exit's quit message,
            // so Exit is posted once more for the loop that the dialog ran in.
            if (Utils.EnvironmentInfo.IsStandAloneApplication)
            {
                FormUtils.ExecuteOnUiThread(() =>
                {
                    System.Windows.Forms.Application.Exit();
                    FormUtils.ExecuteOnUiThread(System.Windows.Forms.Application.Exit);
                });
            }
        }

        public void CancelSessions(Guid[] sessionIds)
        {
            queueLogic.CancelSessions(sessionIds);
        }


        public void RefreshInfo()
        {
            queueLogic.RefreshInfo();
        }

        public UploadStatusSession[] QuerySessionStatus(Guid[] sessionIds)
        {
            return queueLogic.QuerySessionStatus(sessionIds);
        }

        public void DeleteAttachments(Guid[] sessionIds, string[] ids)
        {
            queueLogic.DeleteAttachments(sessionIds, ids);
        }

        /// <summary>
        /// Has no body on purpose: a client calls it to prove the channel works, and any transport
        /// failure shows up as an exception on the client side.
        /// </summary>
        public void Ping()
        {
        }

        /// <summary>
        /// The base implementation reports that no interface was shown; derived classes can
        /// override it.
        /// </summary>
        public virtual bool ShowInterface()
        {
            return false;
        }

        /// <summary>
        /// Opens the configuration dialog through the shared UI helper with the current settings
        /// provider; only inSync comes from the caller.
        /// </summary>
        public ShowConfigResult DisplayConfigDialog(bool inSync)
        {
            return MigrationUtils.Instance.UiHelper.ShowConfig(MigrationUtils.Instance.SettingsProvider, false, inSync, true);
        }

        public void ReleaseSession(Guid id)
        {
            queueLogic.Release(id);
        }

        #endregion

        /// <summary>
        /// Returns a connected proxy to a compatible agent, or null when none could be reached in
        /// time. Each pass starts an agent if a path is found, then tries to connect.
        /// </summary>
        public static IUploaderService AttachToUploadingService(TimeSpan connectTimeout, bool silent)
        {
            Utils.TraceInformation(Utils.Format("{1}: Will try to create uploader service for {0} seconds", connectTimeout.TotalSeconds, DateTime.Now));

            // Deadline for the whole search; a pass may still start after it while bFirstInCycle
            // is set.
            DateTime stop = DateTime.Now.Add(connectTimeout);
            int nAttempt = 0;
            bool cannotConnectWithIt = false;
            bool bFirstInCycle = true;

            // The && binds tighter than ||, so a pass with bFirstInCycle set always runs. A zero
            // timeout therefore still makes attempt 0.
            while (bFirstInCycle || (DateTime.Now < stop) && !cannotConnectWithIt)
            {
                bFirstInCycle = false;

                try
                {
                    Utils.TraceVerbose(string.Format(CultureInfo.InvariantCulture, "Attempt to connect #{0}", nAttempt));

                    string agentPath = null;
                    bool doCheckService = false;
                    bool waitAndCheckService = false;

                    // Attempts run 0, 1, 2, 3, then the default step, then 0 again. Attempt 0
                    // connects only; 1 starts the agent named in the registry; 2 starts the agent
                    // beside this application; 3 connects and then waits.
                    switch (nAttempt)
                    {
                        case 0:
                            doCheckService = true;
                            break;
                        case 1:
                            // Reads the agent path from the current user's registry, read-only; a
                            // missing key or value leaves agentPath null.
                            using (var key = Registry.CurrentUser.OpenSubKey("Software\\SelveNor\\Agent", false))
                            {
                                if (key != null)
                                {
                                    agentPath = key.GetValue("Path") as string;
                                }
                            }
                            if (string.IsNullOrEmpty(agentPath) || !File.Exists(agentPath))
                            {
                                agentPath = null;
                            }
                            break;
                        case 2:
                            agentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelveNorWindowsAgent.exe");
                            break;
                        case 3:
                            doCheckService = true;
                            waitAndCheckService = true;
                            break;
                        default:
                            // Resets the counter so that the increment below brings it back to 0.
                            // This pass neither starts nor connects, and bFirstInCycle makes the
                            // next attempt 0 run even after the deadline.
                            nAttempt = -1;
                            bFirstInCycle = true;
                            break;
                    }

                    // Case 2 builds a path without checking it, so this check keeps a missing
                    // executable from being started.
                    if (string.IsNullOrEmpty(agentPath) || !File.Exists(agentPath))
                    {
                        agentPath = null;
                    }

                    nAttempt++;

                    // Step deadline at most two seconds ahead and never past stop. It bounds both
                    // the idle wait of a started process and the pause in attempt 3.
                    DateTime dtNext = DateTime.Now.AddSeconds(2);

                    if (dtNext > stop)
                        dtNext = stop;

                    // With a null path nothing is started and doCheckService keeps its value;
                    // otherwise it becomes true only if the new process reaches idle.
                    TryStartNewProcess(agentPath, silent, dtNext, ref doCheckService);

                    if (doCheckService)
                    {
                        IUploaderService result = null;

                        ConnectUploaderServiceFactory cf = ClassFactory.Instance.CreatePolicy<ConnectUploaderServiceFactory>();

                        try
                        {
                            Utils.TraceInformation(string.Format("Trying to connect to the transfer agent at {0}", DateTime.Now));

                            result = cf.CreateService();
                            // The proxy creation may succeed even with no listener, so Ping
                            // confirms that an agent answers.
                            result.Ping();

                            Utils.TraceInformation(string.Format("Transfer agent discovered and connected to at {0}", DateTime.Now));

                            IEnvironmentInformation2 ei2 = Utils.EnvironmentInfo as IEnvironmentInformation2;


                            // The extra version information is sent only when the environment
                            // implements IEnvironmentInformation2, and null otherwise.
                            var serviceWrapperInfo = ei2 == null ? null : ei2.AppVersionInformation;

                            var remoteAgentVersion = result.VerifyVersion(Utils.EnvironmentInfo.AppVersion.ToString(), serviceWrapperInfo);

                            var checker = ClassFactory.Instance.CreatePolicy<IVersionCompatibilityChecker>();

                            // An agent that answers but has an incompatible version ends the
                            // search with a localized error.
                            if (!checker.IsCompatible(Utils.EnvironmentInfo, remoteAgentVersion, AppModule.SelveNorWindowsAgent))
                            {
                                cannotConnectWithIt = true;
                                throw new TransparentException(resourceLocalization.GetString("IncompatibleWindowsAgentVersion"));
                            }

                            // Clearing result before returning keeps the finally block from
                            // disposing the proxy handed to the caller.
                            IUploaderService temp = result;

                            result = null;

                            return temp;
                        }
                        catch (TransparentException)
                        {
                            // This rethrow is caught by the outer handler, which logs it and
                            // leaves the loop, so the caller gets null.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // EndpointNotFoundException just means no agent is listening yet,
                            // which is expected during the search, so only other errors are
                            // logged.
                            if (!(ex is EndpointNotFoundException))
                            {
                                Trace.TraceError(ex.ToString());
                            }
                        }
                        finally
                        {
                            try
                            {
                                // Disposes a proxy that failed Ping or the version check; errors
                                // from disposing it are ignored so the search can go on.
                                if (result != null)
                                {
                                    ((IDisposable)result).Dispose();
                                    result = null;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Attempt 3 waits out the step deadline and then forces another cycle that
                    // starts with the default step.
                    if (waitAndCheckService)
                    {
                        FormUtils.WaitUntil(dtNext);
                        bFirstInCycle = true;
                    }

                }
                catch (Exception ex)
                {
                    // When ClassFactory no longer has an instance, the error is treated as
                    // shutdown and null is returned without logging; any other error is logged and
                    // ends the search.
                    if (!ClassFactory.HasInstance) // Application shutted down
                    {
                        return null;
                    }
                    Utils.Trace(ex);
                    break;
                }
            }

            // If we are not able to connect - we are out of options. 

            Utils.TraceError(Utils.Format("{1}: Unable to start uploader service for {0} seconds, will create static uploader module", connectTimeout.TotalSeconds, DateTime.Now));

            return null;
        }


        /// <summary>
        /// Runs the service in this process instead of connecting to an agent. If Start throws, the
        /// instance is disposed before the exception is passed on.
        /// </summary>
        public static IUploaderService StartUploadingService()
        {
            UploaderServiceCommon hostedObject = new UploaderServiceCommon();

            try
            {
                hostedObject.Start();
            }
            catch
            {
                hostedObject.Dispose();
                throw;
            }
            return hostedObject;

        }

        /// <summary>
        /// Starts the executable at path, if one is given, and sets doCheckService to whether it
        /// went idle in time. On an exited process or any error, doCheckService keeps its value.
        /// </summary>
        private static void TryStartNewProcess(string path, bool silent, DateTime dtNext, ref bool doCheckService)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Utils.TraceInformation("Trying to start " + path);

                // Passes "/silent" to the agent when the caller asked for silent operation, and no
                // arguments otherwise.
                using (Process process = Process.Start(path, silent ? "/silent" : ""))
                {
                    if (process != null)
                    {
                        try
                        {
                            Utils.TraceInformation("Process started");

                            process.Refresh();
                            if (!process.HasExited)
                            {
                                // The remaining time to dtNext is clamped to between 1000 and 2000
                                // ms. For example, 300 ms left gives 1000 and 5000 ms left gives
                                // 2000. WaitForInputIdle throws for a process without a message
                                // loop, and the catch below absorbs that.
                                doCheckService = process.WaitForInputIdle(Math.Max(1000, Math.Min((int)dtNext.Subtract(DateTime.Now).TotalMilliseconds, 2000)));
                            }
                            return;
                        }
                        catch
                        {
                            return;
                        }
                    }
                }
            }
        }

        public UploaderServiceCommon()
        {
            queueLogic = new UploadQueueLogic();
        }

        public void Start()
        {
            queueLogic.Start();
        }


        /// <summary>
        /// Only the disposing path releases the queue; this class declares no finalizer.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                queueLogic.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }



        /// <summary>
        /// Does the same as DeleteAttachments with the same arguments.
        /// </summary>
        public void RemoveAttachments(Guid[] sessionIds, string[] attachmentsIds)
        {
            queueLogic.DeleteAttachments(sessionIds, attachmentsIds);
        }

        /// <summary>
        /// Changes the caller's uploadOptions object: a real send whose notify mode is None is
        /// raised to OnDemand before it is queued.
        /// </summary>
        public bool SendMessage(Guid sessionId, SendMessageInfo messageInfo, UploadOptions uploadOptions, bool actualSendEmail)
        {
            if (actualSendEmail && uploadOptions.NotifyRecipientMode == NotifyRecipientMode.None)
            {
                uploadOptions.NotifyRecipientMode = NotifyRecipientMode.OnDemand;
            }

            return queueLogic.QueueSend(sessionId, messageInfo, uploadOptions);
        }



        public static ServiceHost CreateServiceHost()
        {
            return CreateServiceHost(null);
        }

        /// <summary>
        /// Builds, but does not open, a host for hostedObject, or for a new instance when null is
        /// passed. The caller must open the host.
        /// </summary>
        public static ServiceHost CreateServiceHost(UploaderServiceCommon hostedObject)
        {
            List<Uri> baseAddresses = new List<Uri>();

            // One base address, and later one endpoint, for each URI from the connection
            // parameters.
            foreach (string strBaseUri in ClassFactory.Instance.CreatePolicy<IWcfConnectionParameters>().SessionSingleUri())
            {
                Trace.TraceInformation("{1}: Opening host at {0}", strBaseUri, DateTime.Now);
                baseAddresses.Add(new Uri(strBaseUri));
            }

            bool fNew = false;
            ServiceHost result = null;

            try
            {
                // fNew records ownership: only an instance created here is disposed on failure; a
                // caller's instance stays with the caller.
                if (hostedObject == null)
                {
                    fNew = true;
                    hostedObject = new UploaderServiceCommon();
                }

                result = new ServiceHost(hostedObject, baseAddresses.ToArray());

                // Registers a factory over this same instance so that in-process callers use the
                // hosted object itself.
                ClassFactory.Instance.Register<IUploaderServiceFactory>(new SingletonUploaderServiceFactory(hostedObject));

                ServiceHost result1 = result;

                System.ServiceModel.Channels.Binding serviceBinding = ClassFactory.Instance.CreatePolicy<IWcfConnectionParameters>().CreateServiceBinding();

                // All endpoints share one binding object and serve the single IUploaderService
                // contract.
                foreach (Type interfaceType in new Type[] { typeof(IUploaderService) })
                {
                    foreach (Uri uri in baseAddresses)
                    {
                        foreach (OperationDescription od in result.AddServiceEndpoint(interfaceType, serviceBinding, uri).Contract.Operations)
                        {
                            DataContractSerializerOperationBehavior dataContractBehavior = od.Behaviors.Find<DataContractSerializerOperationBehavior>();
                            if (dataContractBehavior == null)
                            {
                                dataContractBehavior = new DataContractSerializerOperationBehavior(od);
                                od.Behaviors.Add(dataContractBehavior);
                            }
                            // Removes the serializer's item-count limit per operation, so replies
                            // with many file or session statuses are not rejected.
                            dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                        }
                    }
                }
                // Adds the error handler only if the description has none, so its
                // ApplyDispatchBehavior hooks the dispatchers once when the host opens.
                ServiceErrorHandler eh = result.Description.Behaviors.Find<ServiceErrorHandler>();

                if (eh == null)
                {
                    eh = new ServiceErrorHandler();
                    result.Description.Behaviors.Add(eh);
                }

                return result1;

            }
            catch
            {
                // On any failure the partly built host is disposed and the exception is rethrown.
                if (fNew)
                {
                    hostedObject.Dispose();
                }
                if (result != null)
                {
                    ((IDisposable)result).Dispose();
                }

                throw;
            }
        }

        #region IUploaderService Members


        /// <summary>
        /// Unpacks the session, new files and resend files and returns one element ID per entry.
        /// </summary>
        public Guid[] Upload(UploadSessionInfo sessionInfo)
        {
            return UploadAttachments(sessionInfo.SessionInfo, sessionInfo.Files, sessionInfo.ResendFiles);
        }

        /// <summary>
        /// A file the queue refused gets an entry without ElementId, so it appears as Guid.Empty in
        /// the returned IDs.
        /// </summary>
        public Guid[] UploadAttachments(SessionInfo sessionInfo, FileSourceInfo[] files, ResendFileInfo[] resendFiles)
        {
            List<UploadInitializedStatusFile> l = new List<UploadInitializedStatusFile>();

            UploadAttachments(l, null, sessionInfo, files, resendFiles);

            List<Guid> results = new List<Guid>();

            foreach (UploadInitializedStatusFile ie in l)
            {
                results.Add(ie.ElementId);
            }

            return results.ToArray();
        }

        /// <summary>
        /// Same as UploadAttachments, but returns the full status entries, including error text and
        /// state.
        /// </summary>
        public UploadInitializedStatusFile[] UploadAttachmentsWithStatus(SessionInfo sessionInfo, FileSourceInfo[] files, ResendFileInfo[] resendFiles)
        {
            List<UploadInitializedStatusFile> l = new List<UploadInitializedStatusFile>();

            UploadAttachments(l, null, sessionInfo, files, resendFiles);

            return l.ToArray();
        }

        /// <summary>
        /// Core of the upload calls. l collects status entries and fileitems collects the added
        /// items; either may be null when the caller does not need it.
        /// </summary>
        private void UploadAttachments(List<UploadInitializedStatusFile> l, List<FileItem> fileitems, SessionInfo sessionInfo, FileSourceInfo[] files, ResendFileInfo[] resendFiles)
        {
            // At least one of the two file lists is required; either one alone may be null.
            if (files == null && resendFiles == null)
            {
                throw new ArgumentNullException("files");
            }

            if (files != null)
            {
                bool addedAnyFiles = false;

                foreach (FileSourceInfo fileSourceInfo in files)
                {
                    Utils.TraceInformation("Adding file " + fileSourceInfo.FilePath + " with " + fileSourceInfo.ElementId);

                    FileItem fileItem = queueLogic.AddFile(sessionInfo, fileSourceInfo.FilePath, fileSourceInfo.ElementId);

                    // A null item means the queue did not accept the file; the status entry then
                    // carries only the source path.
                    if (fileItem == null)
                    {
                        if (l != null)
                        {
                            l.Add(new UploadInitializedStatusFile { SourceFilePath = fileSourceInfo.FilePath });
                        }
                    }
                    else
                    {
                        fileItem.Alias = fileSourceInfo.Alias;

                        if (fileitems != null)
                        {
                            fileitems.Add(fileItem);
                        }

                        if (l != null)
                        {
                            l.Add(new UploadInitializedStatusFile { SourceFilePath = fileSourceInfo.FilePath, ElementId = fileItem.ElementId, Error = fileItem.ErrorMessage, State = fileItem.State });
                        }

                        addedAnyFiles = true;
                    }
                }

                // The queue is resumed only when at least one new file was added, so a call that
                // adds none leaves it as it was.
                if (addedAnyFiles)
                {
                    queueLogic.ResumeQueue();
                }
            }

            if (resendFiles != null)
            {
                // The session is fetched with true and the resend files added to it; their IDs are
                // reported without paths.
                IEnumerable<Guid> ids = queueLogic.GetSession(sessionInfo, true).AddFiles(resendFiles);

                if (l != null)
                {
                    foreach (Guid id in ids)
                    {
                        l.Add(new UploadInitializedStatusFile { ElementId = id });
                    }
                }
            }
        }




        public UploadStatusFile[] QueryFileStatus(Guid[] fileIds)
        {
            return queueLogic.QueryFileStatus(fileIds);
        }



        public string[] ValidateRecipients(string[] recipients)
        {
            return queueLogic.ValidateRecipients(recipients);
        }

        /// <summary>
        /// A Point passed as statusObject sets where the link windows appear; any other value,
        /// including null, gives no position.
        /// </summary>
        public Guid CreateFileLinkSession(FileSourceInfo[] files, object statusObject)
        {
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            Point? start;

            if (statusObject is Point)
            {
                start = (Point)statusObject;
            }
            else
            {
                start = null;
            }

            List<FileItem> fileitems = new List<FileItem>();

            // Each call gets a fresh session that skips the after-upload dialog; its ID is
            // returned to the caller.
            SessionInfo si = new SessionInfo { ShowDialog = DialogAfterUpload.Skip, SessionId = Guid.NewGuid() };

            UploadAttachments(null, fileitems, si, files, null);

            // Files the queue refused produce no FileItem, so only accepted files get a link
            // window.
            foreach (FileItem fileItem in fileitems)
            {
                FormUtils.ShowFileLink(si, fileItem, start);
            }

            return si.SessionId;
        }

        public string CreateFileLinkUrl(CreateFileLinkParameters parameters)
        {
            return queueLogic.CreateFileLinkUrl(parameters);
        }


        #endregion
    }



    /// <summary>
    /// Fault detail sent to clients in place of an unhandled exception; ProvideFault fills in the
    /// message and the full exception text.
    /// </summary>
    [DataContract]
    public class ApplicationFault
    {
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public string ErrorStack { get; set; }

        [DataMember]
        public bool NoRetry { get; set; }
    }

    /// <summary>
    /// Implements a custom error handler which provides fault messages
    /// to clients.
    /// </summary>
    public class ServiceErrorHandler : IErrorHandler, IServiceBehavior
    {
        /// <summary>
        /// Action URI set on every fault message built by ProvideFault.
        /// </summary>
        public const string GenericFaultAction = "http://vendor.example/wcf3/GenericFault";

        #region IErrorHandler Members

        /// <summary>
        /// Logs the error and returns false, so WCF keeps its default handling after the fault is
        /// sent.
        /// </summary>
        public bool HandleError(Exception error)
        {
            if (error != null)
            {
                Trace.TraceError(error.ToString());
            }

            return false;
        }

        /// <summary>
        /// FaultExceptions pass through unchanged. Any other exception is wrapped in an
        /// ApplicationFault with its message and its full ToString text, which includes the stack
        /// trace.
        /// </summary>
        public void ProvideFault(Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault)
        {
            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            if (!(error is FaultException))
            {
                FaultException<ApplicationFault>  ex = new FaultException<ApplicationFault>(new ApplicationFault
                {
                    ErrorMessage = error.Message,
                    ErrorStack = error.ToString()
                }, "Unhandled exception", new FaultCode("UnhandledException"));

                fault = System.ServiceModel.Channels.Message.CreateMessage(version, ex.CreateMessageFault(), GenericFaultAction);
            }
        }

        #endregion

        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Registers this handler on each channel dispatcher of the host; each dispatcher is cast
        /// to ChannelDispatcher.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            if (serviceHostBase == null)
            {
                throw new ArgumentNullException("serviceHostBase");
            }

            foreach (ChannelDispatcherBase cb in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher cd = (ChannelDispatcher)cb;
                cd.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        #endregion
    }
}
