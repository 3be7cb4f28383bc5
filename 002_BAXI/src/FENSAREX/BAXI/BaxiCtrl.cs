/*
 * Wraps a payment terminal link in a COM-visible control. The first Open builds a router, serial
 * transport, sessions, frame protocol, logger and validator, and starts four worker threads over
 * them. Each command packs its arguments into a PaymentRequest, queues it on Channel.Session, and
 * blocks until WaitForApiResponse takes a StateMessage from Channel.Reply. ReceiveLoop runs on its
 * own thread, reads Channel.Client, stores terminal data and raises the public events. Commands
 * return 1 or 0 and leave the reason in MethodRejectCode and MethodRejectInfo or report it through
 * OnError. Open must come first, and Dispose stops the threads and the port.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;


namespace FENSAREX.BAXI
{
    /// <summary>
    /// The class is exposed to COM through an AutoDual class interface. ComSourceInterfaces makes
    /// IBaxiEvents its outgoing interface, so COM sinks receive each .NET event whose name matches
    /// an IBaxiEvents method. Deriving from MarshalByRefObject lets callers in another application
    /// domain use the control by reference.
    /// </summary>
    [ComVisibleAttribute(true),ComSourceInterfaces(typeof(IBaxiEvents)), ClassInterfaceAttribute(ClassInterfaceType.AutoDual),GuidAttribute("9E1546D9-282D-41E8-A8F3-C8CA267B6B0D")]
    public class BaxiCtrl : System.MarshalByRefObject, IDisposable
    {
        // High level Controller objects
        private MessageRouter               mxRouter;
        /// <summary>
        /// Create_Resources hands the same mxRouter to the transport, both sessions and the
        /// protocol, and the router's channels are how the caller's thread, the worker loops and
        /// ReceiveLoop pass messages. All of these stay null until the first Open.
        /// </summary>
        private SerialSession               mxHostSession;
        private TerminalSession             mxSession;
        private FrameProtocol               mxProtocol;

        // Thread instances
        private Thread              mxHostThread;
        /// <summary>
        /// A thread field is non-null from the moment Create_Thread starts it until Destroy_Thread
        /// clears it. Create_Thread relies on that to avoid starting a second loop for the same
        /// component.
        /// </summary>
        private Thread              mxProtocolThread;

        /// <summary>
        /// Runs the terminal session's receive loop.
        /// </summary>
        private Thread              mxSessionThread;
        /// <summary>
        /// Runs ReceiveLoop, so events raised from incoming messages come from this thread rather
        /// than from the caller's.
        /// </summary>
        private Thread              mxReceiveThread;

        // Miscellaneous objects
        private TransportBase               mxTransport;
        /// <summary>
        /// Its checks return -1 when the input passes and otherwise an error code, which the caller
        /// hands to Error_info.
        /// </summary>
        private SettingsValidator           mxValidator;
        /// <summary>
        /// Logger used by ReceiveLoop without a null check. Cancel_Threads drops it only after the
        /// threads are aborted.
        /// </summary>
        private TraceLogger                 mxLogger;
        
        // Exposed properties
        internal string                     assemblyVersion;
        /// <summary>
        /// ReceiveLoop writes termSwVersion, terminalId and terminalDeviceDataTld on its own
        /// thread, and only Error_info writes the two reject fields, on the caller's thread. None
        /// of them is guarded by a lock.
        /// </summary>
        internal string                     termSwVersion;
        internal string                     terminalId;
        internal string                     methodRejectInfo;
        internal byte[]                     terminalDeviceDataTld;
        internal int                        methodRejectCode;
        
        // Properties
        internal string                     logFilePrefix;
        /// <summary>
        /// These backing fields are internal so that TraceLogger.LoadSettings and
        /// SettingsValidator, which receive the control itself during Open, can reach them.
        /// Init_vars starts the numbers at -1 and the strings at empty.
        /// </summary>
        internal string                     logFilePath;
        internal string                     hostIpAddress;
        internal string                     vendorInfoExtended;
        internal string                     deviceString;
        internal int                        traceLevel;
        internal int                        baudRate;
        internal int                        comPort;
        internal int                        hostPort;
        internal int                        indicateEotTransaction;
        internal int                        cutterSupport;
        internal int                        printerWidth;
        internal int                        displayWidth;
        internal int                        powerCycleCheck;
        internal int                        tidSupervision;
        internal int                        autoGetCustomerInfo;
        internal int                        terminalReady;
       

        // Fire event Delegates

        private DisplayTextEventHandler     OnDisplayTextDelegate;
        /// <summary>
        /// Each delegate field holds the invocation list behind one event. The compare-and-swap
        /// loops in the event accessors replace it only as a whole, and the Fire_ methods read it
        /// once per raise.
        /// </summary>
        private TerminalReadyEventHandler   OnTerminalReadyDelegate;
        private PrintTextEventHandler       OnPrintTextDelegate;
        private LocalModeEventHandler       OnLocalModeDelegate;
        private BaxiErrorEventHandler       OnErrorDelegate;

        // byte[] Events
        private TLDReceivedHandler          OnTLDReceivedDelegate;

        // STD_RSP Event
        private StdRspReceivedHandler       OnStdRspDelegate;
            

        //-------------------------------------------
        // Constructor lib
        //-------------------------------------------
        public BaxiCtrl()
        {
            // Only Init_vars does real work here. No router, session or thread exists until Open
            // calls Create_Resources, so a freshly built control starts nothing.
            mxRouter = null;
            mxHostSession = null;
            mxSession = null; 
            mxProtocol = null;
            mxHostThread = null;
            mxProtocolThread = null;
            mxSessionThread = null;
            mxReceiveThread = null;
            mxTransport = null;
            mxValidator = null;
            mxLogger = null;

            Init_vars();
        }

        // event declarations
        public event DisplayTextEventHandler OnDisplayText
        {
            // Delegates are immutable, so adding builds a new list from a snapshot and installs it
            // only if the field still holds that snapshot. If another thread has swapped in a
            // different list meanwhile, CompareExchange returns that list, the test fails and the
            // loop retries from it, so two concurrent adds both survive. Combining with a null
            // field yields the added handler alone.
            add 
            {
                DisplayTextEventHandler handler;
                do 
                {
                    handler = OnDisplayTextDelegate;             
                    DisplayTextEventHandler newHandler = (DisplayTextEventHandler)Delegate.Combine(handler, value);
                    if (Interlocked.CompareExchange(ref this.OnDisplayTextDelegate, newHandler, handler) == handler)
                        break;
                    } while (true);
            }
            
            // Delegate.Remove drops the last occurrence of the handler and leaves the list
            // unchanged when the handler is absent. Once the last handler is gone it yields null,
            // which the Fire_ methods skip.
            remove 
            {
                DisplayTextEventHandler handler;
                do
                {
                    handler = OnDisplayTextDelegate;             
                    DisplayTextEventHandler newHandler = (DisplayTextEventHandler)Delegate.Remove(handler, value);
                    if (Interlocked.CompareExchange(ref this.OnDisplayTextDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }

        
        /// <summary>
        /// Uses the same compare-and-swap scheme as OnDisplayText and is raised when ReceiveLoop
        /// gets APP_TERMINAL_READY.
        /// </summary>
        public event TerminalReadyEventHandler OnTerminalReady
        {
            add 
            {
                TerminalReadyEventHandler handler;
                do 
                {
                    handler = OnTerminalReadyDelegate;         
                    TerminalReadyEventHandler newHandler = (TerminalReadyEventHandler)Delegate.Combine(handler, value);          
                    if (Interlocked.CompareExchange(ref this.OnTerminalReadyDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
            
            remove 
            {
                TerminalReadyEventHandler handler;
                do 
                {
                    handler = OnTerminalReadyDelegate;          
                    TerminalReadyEventHandler newHandler = (TerminalReadyEventHandler)Delegate.Remove(handler, value);             
                    if (Interlocked.CompareExchange(ref this.OnTerminalReadyDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }
        

        /// <summary>
        /// Raised for APP_REPORT_TEXT after the text is logged, and by Report_Error with the
        /// formatted error line.
        /// </summary>
        public event PrintTextEventHandler OnPrintText
        {
            add 
            {
                PrintTextEventHandler handler;
                do 
                {
                    handler = OnPrintTextDelegate;            
                    PrintTextEventHandler newHandler = (PrintTextEventHandler)Delegate.Combine(handler, value);        
                    if (Interlocked.CompareExchange(ref this.OnPrintTextDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
            
            remove 
            {
                PrintTextEventHandler handler;
                do 
                {
                    handler = OnPrintTextDelegate;     
                    PrintTextEventHandler newHandler = (PrintTextEventHandler)Delegate.Remove(handler, value);                 
                    if (Interlocked.CompareExchange(ref this.OnPrintTextDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }
        

        /// <summary>
        /// Raised for APP_LOCAL_MODE with the eleven values read from that message.
        /// </summary>
        public event LocalModeEventHandler OnLocalMode
        {
            add 
            {
                LocalModeEventHandler handler;
                do 
                {
                    handler = OnLocalModeDelegate;          
                    LocalModeEventHandler newHandler = (LocalModeEventHandler)Delegate.Combine(handler, value);          
                    if (Interlocked.CompareExchange(ref this.OnLocalModeDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
            
            remove 
            {
                LocalModeEventHandler handler;
                do 
                {
                    handler = OnLocalModeDelegate;                   
                    LocalModeEventHandler newHandler = (LocalModeEventHandler)Delegate.Remove(handler, value);            
                    if (Interlocked.CompareExchange(ref this.OnLocalModeDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }
        
  
        /// <summary>
        /// Raised only by Report_Error, which can run on the caller's thread (from Open or
        /// WaitForApiResponse) or on the ReceiveLoop thread.
        /// </summary>
        public event BaxiErrorEventHandler OnError
        {
            add 
            {
                BaxiErrorEventHandler handler;
                do 
                {
                    handler = OnErrorDelegate;          
                    BaxiErrorEventHandler newHandler = (BaxiErrorEventHandler)Delegate.Combine(handler, value);         
                    if (Interlocked.CompareExchange(ref this.OnErrorDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
           
            remove 
            {
                BaxiErrorEventHandler handler;
                do 
                {
                    handler = OnErrorDelegate;     
                    BaxiErrorEventHandler newHandler = (BaxiErrorEventHandler)Delegate.Remove(handler, value);             
                    if (Interlocked.CompareExchange(ref this.OnErrorDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }
       

        /// <summary>
        /// Raised for APP_TLD_DATA when FrameCodec.TryReadReply can decode the frame; a failed
        /// decode goes to OnError instead.
        /// </summary>
        public event TLDReceivedHandler OnTLDReceived
        {
            add 
            {
                TLDReceivedHandler handler;
                do 
                {
                    handler = OnTLDReceivedDelegate;            
                    TLDReceivedHandler newHandler = (TLDReceivedHandler)Delegate.Combine(handler, value);            
                    if (Interlocked.CompareExchange(ref this.OnTLDReceivedDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
            
            remove 
            {
                TLDReceivedHandler handler;
                do 
                {
                    handler = OnTLDReceivedDelegate;                  
                    TLDReceivedHandler newHandler = (TLDReceivedHandler)Delegate.Remove(handler, value);             
                    if (Interlocked.CompareExchange(ref this.OnTLDReceivedDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }
        

        /// <summary>
        /// Raised for APP_STD_RSP with the string returned by ReadCode.
        /// </summary>
        public event StdRspReceivedHandler OnStdRsp
        {
            add 
            {
                StdRspReceivedHandler handler;
                do 
                {
                    handler = OnStdRspDelegate;             
                    StdRspReceivedHandler newHandler = (StdRspReceivedHandler)Delegate.Combine(handler, value);          
                    if (Interlocked.CompareExchange(ref this.OnStdRspDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
           
            remove
            {
                StdRspReceivedHandler handler;
                do 
                {
                    handler = OnStdRspDelegate;               
                    StdRspReceivedHandler newHandler = (StdRspReceivedHandler)Delegate.Remove(handler, value);          
                    if (Interlocked.CompareExchange(ref this.OnStdRspDelegate, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }

   
        
        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnDisplayText(string text)
        {
            // Events are raised on the ReceiveLoop thread, not the caller's thread. The field is
            // read once, so a concurrent remove cannot null it between the check and the call.
            OnDisplayTextDelegate?.Invoke(text);
        }
        

        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnTerminalReady()
        {
            OnTerminalReadyDelegate?.Invoke();
        }
        

        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnPrintText(string text)
        {
            OnPrintTextDelegate?.Invoke(text);
        }
        

        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnLocalMode(int result, int accumulatorUpdate, int issuerId, int verificationMethod, int totalAmount, string cardData, string timestamp, string sessionNumber, string sequenceNumber, string stanAuth, string localModeResultData)
        {
            OnLocalModeDelegate?.Invoke(result, accumulatorUpdate, issuerId, verificationMethod, totalAmount, cardData, timestamp, sessionNumber, sequenceNumber, stanAuth, localModeResultData);
        }
        

        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnError(int errorCode, string errorString)
        {
            OnErrorDelegate?.Invoke(errorCode, errorString);
        }
        

        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnStdRsp(string respContent)
        {
            OnStdRspDelegate?.Invoke(respContent);
        }
    

        //------------------------------------------
        // Fires an event to the user
        //------------------------------------------
        protected void Fire_OnTLDReceived(string type, byte[] buf)
        {
            // Every handler in the list gets the same array instance, so a change one handler
            // makes to buf is seen by the handlers after it.
            OnTLDReceivedDelegate?.Invoke(type, buf);
        }
        


        //-------------------------------------------
        // Destructor
        //-------------------------------------------
        ~BaxiCtrl()
        {
            // With disposing false, Dispose does nothing, so finalization neither closes the
            // terminal nor stops the threads. While mxReceiveThread runs, its ThreadStart points
            // at this object and keeps it reachable, so the finalizer cannot run before that
            // thread ends.
            Dispose(false);
        }


        //--------------------------------------------------------
        // Properties
        //--------------------------------------------------------

        public string LogFilePrefix
        {
            // Setters store values as given, without checks. Open validates them through
            // mxValidator.ValidateSettings after TraceLogger.LoadSettings, so a bad value only
            // shows up as Open returning 0 with MethodRejectCode set.
            set { logFilePrefix = value; }
            get { return logFilePrefix; }
        }


        /// <summary>
        /// LogFilePath and LogFilePrefix go, together with TraceLevel, to mxLogger.Configure in
        /// Open. A false result there makes Open call Report_Error(7010) and return 0.
        /// </summary>
        public string LogFilePath
        {
            set {logFilePath = value; }
            get { return logFilePath; }
        }


        /// <summary>
        /// Open passes HostIpAddress and HostPort to mxHostSession.Open, with 60000 as the third
        /// argument, when it reaches the transport step.
        /// </summary>
        public string HostIpAddress
        {
            set {hostIpAddress = value; }
            get { return hostIpAddress; }
        }


        public string VendorInfoExtended
        {
            set {vendorInfoExtended = value; }
            get { return vendorInfoExtended; }
        }


        public int TraceLevel
        {
            set { traceLevel = value; }
            get { return traceLevel; }
        }

        
        /// <summary>
        /// Open passes BaudRate, ComPort and DeviceString to mxTransport.Initialize. When that
        /// returns false, Open reports 7011 and returns 0 without starting the transport.
        /// </summary>
        public int BaudRate
        {
            set { baudRate = value; }
            get { return baudRate; }
        }


        public int ComPort
        {
            set {comPort = value; }
            get { return comPort; }
        }


        public string DeviceString
        {
            set {deviceString = value; }
            get { return deviceString; }
        }


        public int HostPort
        {
            set {hostPort = value; }
            get { return hostPort; }
        }


        /// <summary>
        /// Like the other settings these start at -1. This class never reads them itself; it only
        /// passes the control to LoadSettings and SettingsValidator.
        /// </summary>
        public int IndicateEotTransaction
        {
            set {indicateEotTransaction = value; }
            get { return indicateEotTransaction; }
        }


        public int CutterSupport
        {
            set {cutterSupport = value; }
            get { return cutterSupport; }
        }


        public int PrinterWidth
        {
            set {printerWidth = value; }
            get { return printerWidth; }
        }


        public int DisplayWidth
        {
            set {displayWidth = value; }
            get { return displayWidth; }
        }


        public int PowerCycleCheck
        {
            set {powerCycleCheck = value; }
            get { return powerCycleCheck; }
        }


        public int TidSupervision
        {
            set {tidSupervision = value; }
            get { return tidSupervision; }
        }


        public int AutoGetCustomerInfo
        {
            set {autoGetCustomerInfo = value; }
            get { return autoGetCustomerInfo; }
        }


        public int TerminalReady
        {
            set {terminalReady = value; }
            get { return terminalReady; }
        }

        /// <summary>
        /// Built fresh on each read from assemblyVersion, which Init_vars took from the executing
        /// assembly, placed between fixed text.
        /// </summary>
        public string Version
        {
            get{ return "BaxiCtrlDotNet " + assemblyVersion + " (supports BaxiApi protocol specification v3.3)"; }
        }

        public string Term_sw_version
        {
            get {return termSwVersion; }
        }

        /// <summary>
        /// Empty until ReceiveLoop handles APP_INIT_OK, and overwritten from that thread each time
        /// such a message arrives.
        /// </summary>
        public string TerminalID
        {
            get { return terminalId; }
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy, so a caller that changes it changes
        /// what later reads return. It is null until APP_INIT_OK.
        /// </summary>
        public byte[] TerminalDeviceData_TLD
        {
            get { return terminalDeviceDataTld; }
        }

        /// <summary>
        /// MethodRejectInfo and MethodRejectCode change only in Error_info and are never cleared on
        /// success, so they describe the latest rejected call even after later successful ones.
        /// Before any rejection the code is 0 and the info is null. Errors sent through
        /// Report_Error, such as 7005, 7010 or 7011 from Open, do not touch them.
        /// </summary>
        public string MethodRejectInfo
        {
            get { return methodRejectInfo; }
        }

        public int MethodRejectCode
        {
            get { return methodRejectCode; }
        }

        
        /// <summary>
        /// Puts every setting back to its unset value and reads the assembly version. The reject
        /// fields and the event delegates are not reset here.
        /// </summary>
        private void Init_vars()
        {
            // Initialize value NETCtrl properties
            logFilePrefix = String.Empty;
            logFilePath   = String.Empty;
            hostIpAddress = String.Empty;
            vendorInfoExtended = String.Empty;

            traceLevel	= -1;
            baudRate		= -1;
            comPort		= -1;
            hostPort		= -1;
            indicateEotTransaction = -1;
            cutterSupport  = -1;
            printerWidth   = -1;
            displayWidth   = -1;
            powerCycleCheck = - 1;
            tidSupervision = - 1;
            autoGetCustomerInfo = - 1;
            terminalReady = - 1;

        
            deviceString = String.Empty;

            // Determine version of executing assembly
            Assembly exeAssembly	= Assembly.GetExecutingAssembly();
            AssemblyName	assemblyName		= exeAssembly.GetName();
            // AssemblyName.Version.ToString yields all four parts, for example 1.2.0.0.
            assemblyVersion 						= assemblyName.Version.ToString();
	
            termSwVersion 		= String.Empty;
            terminalId 			= String.Empty;
            terminalDeviceDataTld = null;  
        
        }

        /// <summary>
        /// Blocks the calling thread for at most 2000 ms waiting for one reply, and returns Failed
        /// unless that reply is a StateMessage. Each command calls it right after queuing its
        /// request, so a request is paired with the next message taken from Channel.Reply. For
        /// example, a State reply carrying Busy returns Busy, which SendXmlCmd turns into reject
        /// code 7100.
        /// </summary>
        private StateMessage.MessageState WaitForApiResponse() 
        {		
            MessageBase        reply                  = null;
            StateMessage.MessageState result           = StateMessage.MessageState.Failed;

            // If more than one reply is already queued, ErrorText.ThrowError is called. With
            // exactly one queued, that reply is taken at once as this call's answer, without
            // waiting.
            if(mxRouter.GetCount(Channel.Reply) > 1)
                ErrorText.ThrowError("DBG1: ERROR WaitForSingleObject");

            // Waits up to 2000 ms; a timeout comes back as a Timeout message.
            mxRouter.Receive(Channel.Reply, ref reply, 2000);

            MessageBase.ProtocolKind kind = reply.GetProtocolKind();
            if(kind == MessageBase.ProtocolKind.Timeout)
            {
                // A timeout is reported to the user and returns Failed, which callers treat as
                // failure.
                Report_Error(7009);
            }
            else if(kind == MessageBase.ProtocolKind.State)
            {
                result = ((StateMessage) reply).GetState();
            }
            else
            {
                // Any other reply kind goes to ErrorText.ThrowError with a resource string; if
                // that call returns, result stays Failed.
                ErrorText.ThrowError(ResourceStrings.GetString(-951404540));
            }
            
            return result;
        }

        //------------------------------------------
        // Returns true if resources has been created
        //------------------------------------------
        private bool Ready()
        {
            // Only tests that resources were created, not that Open succeeded, so it still returns
            // true after a failed Open. It turns false again only when Cancel_Threads clears
            // mxSession.
            if(mxSession == null)
                return false;
            else
                return true;
        }

        //------------------------------------------
        // Create resources
        //------------------------------------------
        private void Create_Resources()
        {
            // Each object is created only if it is missing. The router comes first because the
            // transport, sessions and protocol are built around it, and the logger comes before
            // the session that takes it. Cancel_Threads keeps mxRouter and mxValidator, so an Open
            // after Dispose reuses both and rebuilds the rest.
            if(mxRouter == null)
                mxRouter = new MessageRouter();

            if(mxTransport == null)
                mxTransport = new SerialTransport(mxRouter);

            if(mxLogger == null)
                mxLogger = new TraceLogger(this);

            if(mxValidator == null)
                mxValidator = new SettingsValidator(this);

            if(mxSession == null)
                mxSession = new TerminalSession(this, mxRouter, mxLogger);

            if(mxProtocol == null)
                mxProtocol = new FrameProtocol(mxRouter, mxTransport);

            if(mxHostSession == null)
                mxHostSession = new SerialSession(mxRouter);
     
            // Threads start only after every object exists, because each ThreadStart is bound to
            // one of them. Their loops run from this point on, before Open has sent its first
            // request. A second call adds no threads while the fields are still set.
            Create_Thread(ref mxSessionThread, new ThreadStart(mxSession.RunReceiveLoop));
            Create_Thread(ref mxReceiveThread, new ThreadStart(ReceiveLoop));
            Create_Thread(ref mxHostThread, new ThreadStart(mxHostSession.ProcessLoop));
            Create_Thread(ref mxProtocolThread, new ThreadStart(mxProtocol.RunReceiveLoop));
        }


        //------------------------------------------
        // Destroy the environment
        //------------------------------------------
        private void Cancel_Threads()
        {
            // Teardown runs in this order: reset the logger, dispose the transport, abort and join
            // each of the four threads, then drop the session, protocol and host session
            // references. Because mxSession becomes null, Ready returns false afterwards, and the
            // next Open rebuilds everything that was dropped.
            if(mxLogger != null)
            {
                mxLogger.Reset();
            }
          
            // Disconnect serial port if not closed before..
            if(mxTransport != null)
            {
                mxTransport.Dispose();
                mxTransport = null;
            }

            Destroy_Thread(ref mxSessionThread);
            Destroy_Thread(ref mxReceiveThread);
            Destroy_Thread(ref mxProtocolThread);
            Destroy_Thread(ref mxHostThread);
            // Dropped only now: a loop still running writes to the reset logger, which ignores it.
            mxLogger = null;
         
            mxSession = null;
            mxProtocol = null;
            mxHostSession = null;
        }
    

        //------------------------------------------
        // Create a new thread and delete existing
        //------------------------------------------
        private void Create_Thread(ref Thread thrd, ThreadStart thrdstart)
        {
            // If there is existing thread, don't start a new one...
            if(thrd == null)
            {
                // New threads keep the default foreground state, so the process does not exit
                // while they run unless Destroy_Thread aborts them.
                thrd = new Thread(thrdstart);
                thrd.Priority = ThreadPriority.Normal;
                thrd.Start();
            }
        }
 

        //------------------------------------------
        // Destroy a thread
        //------------------------------------------
        private void Destroy_Thread(ref Thread thrd)
        {
            // Is there a thread? If so, destroy it first
            if(thrd != null)
            {
                // Abort raises ThreadAbortException inside the loop, and ReceiveLoop catches it to
                // end quietly. Join waits at most 1000 ms and its result is not checked, so a
                // thread still running after that is simply dropped from the field.
                thrd.Abort();
                thrd.Join(1000);
                thrd = null;
            }
        }
      

        //--------------------------------------------------
        // Writes log and stores the reject code and text
        //--------------------------------------------------
        private void Error_info(int errorCode)
        {
            // Records a rejection without raising an event. The text comes from
            // ResponseCodeText.Lookup, is logged as "[code] - text" when a logger exists, and is
            // stored with the code. For example, Error_info(7103) sets MethodRejectCode to 7103
            // and MethodRejectInfo to ResponseCodeText.Lookup(7103).
            string msg = @"[" + errorCode.ToString() + "] - " + ResponseCodeText.Lookup(errorCode);
            if(mxLogger != null)
                mxLogger.Write(msg, false);
            methodRejectCode = errorCode;
            methodRejectInfo = ResponseCodeText.Lookup(errorCode);
        }

    
        //------------------------------------------
        // Fires an event to user and writes log
        //------------------------------------------
        private void Report_Error(int errorCode)
        {
            // Unlike Error_info, this takes its text from ErrorText.GetMessageText and leaves the
            // reject fields alone. The "[code] - text" line is logged and sent to OnDisplayText
            // and OnPrintText, and then OnError gets the code and the bare text, all on whichever
            // thread called.
            string msg = @"[" + errorCode.ToString() + "] - " + ErrorText.GetMessageText(errorCode);

            if(mxLogger != null)
                mxLogger.Write(msg, false);

            Fire_OnDisplayText(msg);
            Fire_OnPrintText(msg);
            Fire_OnError(errorCode, ErrorText.GetMessageText(errorCode));
        }


        //------------------------------------------
        // Debug logging
        //------------------------------------------
        private void Debug_Log(string Text)
        {
            // Frames the text between two copies of the same resource line. Nothing is written
            // until Create_Resources has made the logger.
            if(mxLogger != null)
            {
                mxLogger.Write(ResourceStrings.GetString(-951404457), false);
                mxLogger.Write(Text, false);
                mxLogger.Write(ResourceStrings.GetString(-951404457), false);
            }
        }
     

        //------------------------------------------
        // Interface methods
        //------------------------------------------

        //------------------------------------------
        // implement IDisposable
        //------------------------------------------
        public void Dispose()
        {
            // Finalization is suppressed because Dispose(true) has already done the whole
            // teardown.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        


        //---------------------------------------------
        // Dispose implementation
        //---------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            // Close runs first, while the worker threads are still running, because its CLO
            // request waits on Channel.Reply for an answer.
            if (disposing)
            {
                try
                {
                    Close();
                }
                finally
                {
                    // A failed close still releases the threads and the port.
                    Cancel_Threads();
                }
            }
        }
        
        
        //----------------------------------------------
        // Loads the settings and prepares for
        // sending commands
        //----------------------------------------------
        public int Open()
        {
            // Runs its steps in order and skips every remaining step once result is false: the OPT
            // request, loading and validating settings, logger setup, host session and transport
            // start, then the CRE request. For example, if the OPT reply times out,
            // WaitForApiResponse fires OnError with 7009, this method records 7102 and returns 0,
            // and the threads started by Create_Resources keep running. Calling Open again reuses
            // the existing resources.
            bool result = true;
            if(!Ready())
                Create_Resources();

            //------------------------------------------
            // 1. Request the options
            //------------------------------------------
            StateMessage.MessageState retVal;
            PaymentRequest optionXml = new PaymentRequest(PaymentRequest.RequestKind.OPT);
            mxRouter.Enqueue(Channel.Session, optionXml);
            

            // The OPT exchange happens before any settings are loaded and before the serial
            // transport is set up.
            retVal = WaitForApiResponse();
            if(retVal != StateMessage.MessageState.Ok)
            {
                Error_info(7102);
                result = false;
            }

            //----------------------------------------------------
            // Read configuration to class object instance
            //----------------------------------------------------
            if(result == true)
            {
                TraceLogger.LoadSettings(this);

                int configdatares = mxValidator.ValidateSettings();
                // -1 means every setting passed; any other value is the reject code.
                if(configdatares == -1)
                { 
                    result = true;
                }
                else
                {
                    result = false;
                    Error_info(configdatares);
                }
            }


            //----------------------------------------
            // 2.2 Setup logging
            //---------------------------------------
            if(result == true)
            {
                // The logger is configured only now, after the settings are loaded, because its
                // level, path and prefix come from them.
                if(mxLogger.Configure(traceLevel, logFilePath, logFilePrefix) == true)
                {
                    mxLogger.Write("NET-CTRL initialized", true);
                    Debug_Log(ResourceStrings.GetString(-951404389));
                }
                else
                {
                    result = false;
                    Report_Error(7010);
                }
            }


            //----------------------------------------------------
            // Open host session and com-port. BaxiApi : 7011
            //----------------------------------------------------
            if(result == true)
            {
                // No outcome of mxHostSession.Open is tested here; only the transport's Initialize
                // decides whether Open continues.
                mxHostSession.Open(hostPort, hostIpAddress, 60000);

                if(mxTransport.Initialize(comPort, baudRate, deviceString) == true)
                {
                    // Start the low-level transport
                    mxTransport.Start();
                }
                else
                {
                    Report_Error(7011);
                    result = false;
                }

                
                //----------------------------------------
                // Open and initialize low-level API
                //----------------------------------------
                if(result == true)
                {
                    // CRE goes out only after the transport has started. Its failure is reported
                    // through OnError with 7005 rather than stored in the reject fields.
                    PaymentRequest createXml = new PaymentRequest(PaymentRequest.RequestKind.CRE);
                    mxRouter.Enqueue(Channel.Session, createXml);

                    retVal = WaitForApiResponse();
                    if(retVal != StateMessage.MessageState.Ok)
                    {
                        Report_Error(7005);
                        result = false;
                    }
                }
            }


            // With 0, the reason is either in MethodRejectCode or was sent through OnError,
            // depending on which step failed.
            if(result == true)
                return 1;
            else
                return 0;
    
        }
        
        
        
        //----------------------------------------------------
        // Closes all communication and releases resources
        //----------------------------------------------------
        public int Close()
        {
            // Does nothing and still returns 1 when resources were never created. Otherwise it
            // logs, closes the port and host session, then sends CLO through SendXmlCmd, and any
            // result other than 1 goes to ErrorText.ThrowError. Resources stay in place, so Ready
            // stays true and a second Close sends CLO again.
            if (Ready())
            {
                Debug_Log(ResourceStrings.GetString(-951404370));
                // The serial port is closed and its monitor stopped before the close request.
                mxTransport.ClosePort(true);
                mxHostSession.Close();

                // Close API level
                PaymentRequest destroyXml = new PaymentRequest(PaymentRequest.RequestKind.CLO);
                int res = SendXmlCmd(destroyXml);
                if(res != 1)
                    ErrorText.ThrowError("Error with closing sequence, res: ");

            }

            return 1;
        }
                    


        //----------------------------------
        // SendXmlCmd
        //----------------------------------
        private int SendXmlCmd(PaymentRequest api_command)
        {
            // Queues the request and converts the reply state to 1 or 0: Busy records 7100,
            // Pending 7104, Failed 7101 and NotOpen 7103, and every other state returns 1. A
            // timeout comes back as Failed, so the caller sees OnError with 7009 followed by
            // MethodRejectCode 7101.
            StateMessage.MessageState returningValue;
            int           result         = 0;            // Default error

            // Write request to application layer
            mxRouter.Enqueue(Channel.Session, api_command);

            // Wait for an incoming response from NetBaxiApi
            returningValue = WaitForApiResponse();
            if(returningValue == StateMessage.MessageState.Busy)
            {
                Error_info(7100);
            }
            else if(returningValue == StateMessage.MessageState.Pending)
            {
                Error_info(7104);
            }
            else if(returningValue == StateMessage.MessageState.Failed)
            {
                Error_info(7101);
            }
            else if(returningValue == StateMessage.MessageState.NotOpen)
            {
                Error_info(7103);
            }   
            else
            {
                result = 1;
            }

            return result;
        }
        //----------------------------------
        // Administration
        //----------------------------------

        public int Administration(int AdmCode, string OperID) 

        {
            // Returns 0 without setting a reject code when Open has not created resources.
            // Otherwise the code and operator string must pass ValidateDisplayCode before a
            // SND_ADM_VAR request is sent, and a failing check stores its code. The uint cast used
            // for logging keeps the bit pattern, so -1 is logged from 4294967295.
            int admValCheck;
            int result = 0;

            if(Ready())
            {
                Debug_Log("Administration("
                            + DataConverter.ToHexString((uint)AdmCode) + @","
                            + OperID + ")");

                admValCheck = mxValidator.ValidateDisplayCode(AdmCode, OperID);
                if(admValCheck == -1)
                {
                    PaymentRequest xml = new PaymentRequest(PaymentRequest.RequestKind.SND_ADM_VAR);
                    xml.merchantId = OperID;
                    xml.Sequence(AdmCode);
                    result = SendXmlCmd(xml);
                }
                else
                {
                    Error_info(admValCheck);
                }
            }

            return result;
        }


        //--------------------------------------
        // TransferAmount
        //--------------------------------------
        public int TransferAmount_V3(string  OperID,
                            int     type1,		int     amount1,
                            int     type2,		int     amount2,
                            int     type3,		int     amount3,
                            string  data,
                            string  articleDetails,
                            string  paymentConditionCode)
        {
            // The request is built before the Ready check but filled and sent only when ready. If
            // not ready, 7103 is recorded, the same code SendXmlCmd uses for NotOpen. Arguments
            // map by position: type1, amount1, type2, amount2, type3, amount3, data,
            // articleDetails and paymentConditionCode fill transactionType, amount, currencyCode,
            // secondaryAmount, statusFlag, detail, customerName, reference and code.
            PaymentRequest xmlMes = new PaymentRequest(PaymentRequest.RequestKind.SND_TXN);
            int trxValCheck;
            int result = 0;
     

            if(Ready())
            {

                Debug_Log("TransferAmount_V3("
                            + OperID + @","
                            + DataConverter.ToHexString((uint)type1) + @","
                            + amount1.ToString() + @","
                            + DataConverter.ToHexString((uint)type2) + @","
                            + amount2.ToString() + @","
                            + DataConverter.ToHexString((uint)type3) + @","
                            + amount3.ToString() + @","
                            + data + @","
                            + articleDetails + ")");
            
                xmlMes.merchantId = OperID;
                xmlMes.transactionType = type1;
                xmlMes.amount = amount1;
                xmlMes.currencyCode = type2;
                xmlMes.secondaryAmount = amount2;
                xmlMes.statusFlag = type3;
                xmlMes.detail = amount3;
                xmlMes.customerName = data;
                xmlMes.reference = articleDetails;
                xmlMes.code = paymentConditionCode;

                // ValidateMessage gets the fully filled request, including paymentConditionCode,
                // which is the only argument the debug line leaves out.
                trxValCheck = mxValidator.ValidateMessage(xmlMes);
                if(trxValCheck == -1)
                {
                    result = SendXmlCmd(xmlMes);
                }
                else
                {
                    Error_info(trxValCheck);
                }

            }
            else
                Error_info(7103);

             return result;
        }

        //--------------------------------------
        // TransferAmount
        //--------------------------------------
        public int TransferAmount_V2(string  OperID,
                                     int     type1,		int     amount1,
                                     int     type2,		int     amount2,
                                     int     type3,		int     amount3,
                                     string  data,
                                     string  articleDetails)
        {
            // Makes the same call with String.Empty as the payment condition code.
            return TransferAmount_V3(OperID, type1, amount1, type2, amount2, type3, amount3, data, articleDetails, String.Empty);
        }


        //--------------------------------------
        // SendTLD
        //--------------------------------------
        public int SendTLD(string typeString, byte[] tldField)
        {
            // Each of three checks records its own code and returns 0 at once: 7508 when the type
            // string names no known kind, 7509 when the bytes do not suit that kind, and 7510 when
            // no request can be built. When not ready, it returns 0 without a code.
            int result = 0;

            if(Ready())
            {
                Debug_Log("SendTLD("
                            + typeString + @","
                            + tldField
                            + ")");

                
                FrameCodec.DeviceKind tlv;
                if(!FrameCodec.TryParseDeviceKind(typeString, out tlv))
                { //If TLV type ""tag.32.ef"" is not in the range defined in the Annex of The BaxiApi Specification, then error is reported and the request ignored.
                    Error_info(7508);
                  return 0; // Error: ERR_INVALID_PARAM
                }
                if(!FrameCodec.IsValidFrame(tlv, tldField))
                {
                    Error_info(7509);
                    return 0; // Error: ERR_INVALID_PARAM
                }

                
                PaymentRequest cmd;
                if(!FrameCodec.TryBuildRecord(tlv, tldField, out cmd))
                {
                    Error_info(7510);
                    return 0; // Error: ERR_INTERNAL_ERROR
                }
        
                result = SendXmlCmd(cmd);
            }

            return result;
        }
                                


        //--------------------------------------
        // TransferCardData
        //--------------------------------------
        public int TransferCardData(int trackType, string trackData)

        {
            // Only the length of trackData goes to the log: a 37-character track logs "<37 chars>"
            // and null logs "<0 chars>". After validation the type is narrowed to a byte that
            // keeps its low 8 bits, so 0x1A2 would be stored as 0xA2.
            PaymentRequest xmlMes = new PaymentRequest(PaymentRequest.RequestKind.SND_DATA_VAR);
            int trxValCheck;
            int result = 0;

            if(Ready())
            {
                Debug_Log("TransferCardData("
                            + DataConverter.ToHexString((uint)trackType) + @","
                            + "<" + (trackData == null ? 0 : trackData.Length).ToString() + " chars>" + ")");

                trxValCheck = mxValidator.ValidateRequestCode(trackType, trackData);
           
                if(trxValCheck == -1)
                {
                    xmlMes.flags = (byte)trackType;
                    xmlMes.extraInfo = trackData;
                    result = SendXmlCmd(xmlMes);
                }
                else
                {
                    Error_info(trxValCheck);
                }
            }

            return result;
        }
        
        //----------------------------------
        // BiBAdministration
        //----------------------------------
        public int BiBAdministration(int AdmCode, string OperID) 
        {
            // Same shape as Administration, but the check is ValidateAmountField and the request
            // kind is SND_BIB_ADM_VAR.
            int admValCheck;
            int result = 0;

            if(Ready())
            {
                Debug_Log("BiBAdministration("
                            + DataConverter.ToHexString((uint)AdmCode) + @","
                            + OperID + ")");

                admValCheck = mxValidator.ValidateAmountField(AdmCode, OperID);
                if(admValCheck == -1)
                {
                    PaymentRequest xml = new PaymentRequest(PaymentRequest.RequestKind.SND_BIB_ADM_VAR);
                    xml.merchantId = OperID;
                    xml.Sequence(AdmCode);
                    result = SendXmlCmd(xml);
                }
                else
                {
                    Error_info(admValCheck);
                }
            }

            return result;
        }
        
        //---------------------------------
        // BiBTransaction
        //---------------------------------
        public int BiBTransaction(int amount, string transactionData)

        {
            // No validator runs here. amount goes in through Attempts, transactionData goes into
            // remarks, and the request is sent as it is. When not ready, it returns 0 without a
            // reject code.
            int result = 0;

            if(Ready())
            {
                Debug_Log("BiBTransaction("
                            + amount.ToString() + @","
                            + transactionData + ")");

                PaymentRequest xmlMes = new PaymentRequest(PaymentRequest.RequestKind.SND_BIB_TXN);
                xmlMes.Attempts(amount);
                xmlMes.remarks = transactionData;
                result = SendXmlCmd(xmlMes);
                
            }

            return result;
        }



        //--------------------------------------
        // GetTLDTag
        //--------------------------------------
        public bool GetTLDTag(byte[] wantedTldTag, byte[] tldBuffer, out byte[] wantedTldTagValue)
        {
            // A pure lookup that needs neither Open nor the threads. It returns true only when
            // FrameCodec.FindMatchingBlock finds the tag, and the out value is whatever that call
            // set.
            bool bRetVal = false;
            if(FrameCodec.FindMatchingBlock(wantedTldTag, tldBuffer, out wantedTldTagValue))
            {
                bRetVal = true;
            }

            return bRetVal;
        }


        //--------------------------------------
        // ReceiveLoop
        //--------------------------------------
        internal void ReceiveLoop()
        {
            // Runs on mxReceiveThread, waiting without a timeout (-1) for each message on
            // Channel.Client and handling it by message type. It ends only when Destroy_Thread
            // aborts it, which is caught below, or when some other exception escapes.
            MessageBase    reply = null;

            try
            {
                while(true)
                {
                    // Wait for messages from NetBaxiApi low level thread
                    mxRouter.Receive(Channel.Client, ref reply, -1);

                    switch (reply.GetMessageType())
                    {
                        case MessageBase.MessageKind.APP_INIT_OK:
                            {
                                // Receive TerminalID and send to user
                                terminalId           = reply.GetData(FrameCodec.Tag1002);
                                // These values back the TerminalID, Term_sw_version and
                                // TerminalDeviceData_TLD getters, which the caller may read on
                                // another thread. This case raises no event.
                                termSwVersion      = reply.GetData(FrameCodec.Tag1004);
                                terminalDeviceDataTld = reply.GetAllTLDTags();
                            
                                mxLogger.Write(new StringBuilder(@"App Init OK with TID:").Append(terminalId).ToString(), false);
                                mxLogger.Write(new StringBuilder(@"App Init OK with Version:").Append(termSwVersion).ToString(), false);
                                mxLogger.Write(new StringBuilder(@"...and TLD:")
                                                                    .Append(reply.GetData(FrameCodec.Tag1005))
                                                                    .ToString(), false);
                            }
                            break;

                        case MessageBase.MessageKind.APP_DISPLAY_TEXT:         // requests for display string
                            {
                                // User event
                                Fire_OnDisplayText(reply.GetDisplayText());
                            }
                            break;

                        case MessageBase.MessageKind.APP_TERMINAL_READY:         // terminal is ready
                            {
                                // User event
                                Fire_OnTerminalReady();
                            }
                            break;

                        case MessageBase.MessageKind.APP_REPORT_TEXT:          // core is reporting on-going activity
                            {
                                // GetPrintText is read twice, once for the log and once for the
                                // event.
                                mxLogger.Write(reply.GetPrintText(), false);
                                // User event
                                Fire_OnPrintText(reply.GetPrintText());
                            }
                            break;

                        case MessageBase.MessageKind.APP_LOCAL_MODE:          // matching completed locally
                            {
                                // User event
                                mxLogger.Write(new StringBuilder(@"BXI_APP_LOCAL_MODE::").Append(reply.GetResult().ToString()).ToString(), false);
                                mxLogger.Write(new StringBuilder(@"BXI_APP_LOCAL_MODE::").Append(reply.GetIssuerId().ToString()).ToString(), false);
                                mxLogger.Write(new StringBuilder(@"BXI_APP_LOCAL_MODE::").Append(reply.GetVerifMethod().ToString()).ToString(), false);
                                mxLogger.Write(new StringBuilder(@"BXI_APP_LOCAL_MODE::").Append(reply.GetResultData().ToString()).ToString(), false);

                                // Arguments follow the LocalModeEventHandler order: GetInvoiceNo
                                // feeds sequenceNumber and GetAuth feeds stanAuth.
                                Fire_OnLocalMode(reply.GetResult(),
                                                reply.GetAccUpdate(),
                                                reply.GetIssuerId(),
                                                reply.GetVerifMethod(),
                                                reply.GetAmount(),
                                                reply.GetCardData(),
                                                reply.GetTime(),
                                                reply.GetSessionNo(),
                                                reply.GetInvoiceNo(),
                                                reply.GetAuth(),
                                                reply.GetResultData());
                            }
                            break;

                        case MessageBase.MessageKind.APP_TLD_DATA:     // parse TLD data
                            {
                                byte[] tldBase;
                                string tldType;

                                // Treats the reply as a ProtocolFrame. A decode failure is
                                // reported with 7015, the same code a DataError control message
                                // gets below.
                                if(FrameCodec.TryReadReply((ProtocolFrame) reply, out tldBase, out tldType))
                                    Fire_OnTLDReceived(tldType, tldBase);
                                else
                                    Report_Error(7015);
                            }
                            break;

                        case MessageBase.MessageKind.APP_STD_RSP:     // parse STD_RSP blob
                            {
                                try
                                {
                                    // Only NullReferenceException is caught here, whether it comes
                                    // from ReadCode or from a handler, and the loop carries on
                                    // with the next message.
                                    Fire_OnStdRsp(reply.ReadCode());
                                }
                                catch(NullReferenceException)
                                {
                                }
                            }
                            break;

                        case MessageBase.MessageKind.APP_ERROR:
                            {
                                // An APP_ERROR that is not a Control message is dropped without a
                                // report. Control kinds map to reported codes: PortError gives
                                // 7012, any unlisted kind gives 7001, and CommError shares 7009
                                // with a reply timeout.
                                if(reply.GetProtocolKind() == MessageBase.ProtocolKind.Control)
                                {
                                    int errorCode;
                                    switch(((ControlMessage) reply).GetKind())
                                    {
                                        case ControlMessage.ControlCode.CommError:
                                            errorCode = 7009;
                                            break;
                                        case ControlMessage.ControlCode.HostError:
                                            errorCode = 6006;
                                            break;
                                        case ControlMessage.ControlCode.NoAnswer:
                                            errorCode = 2011;
                                            break;
                                        case ControlMessage.ControlCode.Busy:
                                            errorCode = 7007;
                                            break;
                                        case ControlMessage.ControlCode.PortError:
                                            errorCode = 7012;
                                            break;
                                        case ControlMessage.ControlCode.DataError:
                                            errorCode = 7015;
                                            break;
                                        default:
                                            errorCode = 7001;
                                            break;
                                    }
                                    Report_Error(errorCode);
                                }
                            }
                            break;

                        default:
                            // A message type not listed here goes to ErrorText.ThrowError with a
                            // resource string.
                            ErrorText.ThrowError(ResourceStrings.GetString(-951404032));
                            break;
                    }
                }

            }
            catch(ThreadAbortException)
            {
            }
        }
    }
}//namespace FENSAREX.BAXI
