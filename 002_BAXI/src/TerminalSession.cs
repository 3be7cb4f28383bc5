/*
 * Runs the payment session as a state machine. RunReceiveLoop blocks on the router's Session
 * channel with the current timeout and dispatches each message by protocol kind to a handler.
 * Handlers move between SessionState values through ChangeState, which also sets the next receive
 * timeout, and they enqueue outgoing messages to the Client, Terminal, Host and Reply channels. An
 * accepted client request stays in pendingRequest until a terminal frame or a failure clears it;
 * while it is set, new requests get Busy and Poll messages replay it. Messages that arrive in a
 * state that cannot take them are pushed back to the front of the Session queue by Requeue, and
 * failures end the request through SendMessage with a control code.
 */
#pragma warning disable 1591
using System.Threading;
using FENSAREX.BAXI;

internal sealed partial class TerminalSession {
	private MessageRouter router;
	private BaxiCtrl controller;
	/// <summary>
	/// Receive timeout handed to router.Receive. ChangeState sets it per state, with -1 in PowerOn
	/// and Ready, and a tag-67 message can override it while in WaitTerminal.
	/// </summary>
	private int timeout;
	private SessionState state;
	/// <summary>
	/// Poll retries that Requeue has made for the pending request; after 3 the request fails with
	/// RetriesExceeded.
	/// </summary>
	private int retryCount;
	/// <summary>
	/// Number of times Recall has re-queued host data during a Transaction; capped at 10.
	/// </summary>
	private int recallCount;
	/// <summary>
	/// Accepted request still waiting on the terminal; while it is set, new requests are answered
	/// Busy and Poll replays it.
	/// </summary>
	private PaymentRequest pendingRequest;
	/// <summary>
	/// Created by the Open request and used when a tag-99 reply arrives in Opening.
	/// </summary>
	private TransactionJournal journal;
	/// <summary>
	/// Shared buffer for host data wrapped by BuildReplyHeader; it is replaced by a larger array
	/// when needed.
	/// </summary>
	private byte[] frameBuffer;
	private TraceLogger logger;
	/// <summary>
	/// Whether to wait for the terminal's ready frame after a transaction; recomputed from
	/// controller.terminalReady on PowerOn and Ready.
	/// </summary>
	private bool indicateEot;
	private ReceiptData receiptData;

	/// <summary>
	/// Starts in PowerOn with nothing pending, so only Query, Open and Close can succeed until Open
	/// has run.
	/// </summary>
	internal TerminalSession(BaxiCtrl controller, MessageRouter router, TraceLogger logger) {
		this.pendingRequest = null;
		this.retryCount = 0;
		this.recallCount = 0;
		this.controller = controller;
		this.router = router;
		this.state = SessionState.PowerOn;
		this.timeout = -1;
		this.receiptData = new ReceiptData();
		this.frameBuffer = new byte[2048];
		this.logger = logger;
		this.journal = null;
		this.indicateEot = (controller.terminalReady == 1);
	}

	~TerminalSession() {
		this.logger = null;
	}

	private string GetStateName(SessionState value) {
		string text = null;
		switch (value) {
		case SessionState.PowerOn:
			text = ResourceStrings.GetString(-951402817);
			break;
		case SessionState.CardNumber:
			text = ResourceStrings.GetString(-951402830);
			break;
		case SessionState.Transaction:
			text = ResourceStrings.GetString(-951402815);
			break;
		case SessionState.Opening:
			text = ResourceStrings.GetString(-951402800);
			break;
		case SessionState.Ready:
			text = ResourceStrings.GetString(-951402783);
			break;
		case SessionState.WaitTerminal:
			text = ResourceStrings.GetString(-951402760);
			break;
		case SessionState.IndicateEot:
			text = ResourceStrings.GetString(-951410417);
			break;
		case SessionState.HostTransfer:
			text = ResourceStrings.GetString(-951410426);
			break;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951410411));
			break;
		}
		return text;
	}

	private void FillReceiptData() {
		char[] digits = new char[4];
		int count = 0;
		int i;
		for (i = 0; i < this.controller.assemblyVersion.Length; i++) {
			if (this.controller.assemblyVersion[i] != '.' && count < 4) {
				digits[count] = this.controller.assemblyVersion[i];
				count++;
			}
		}
		string version = new string(digits);
		this.receiptData.reprint = this.controller.CutterSupport;
		this.receiptData.batchNumber = this.controller.DisplayWidth;
		this.receiptData.sequenceNumber = this.controller.PrinterWidth;
		this.receiptData.terminalId = ResourceStrings.GetString(-951410378) + version + ResourceStrings.GetString(-951410355);
		this.receiptData.useHashMark = this.controller.IndicateEotTransaction;
		this.receiptData.merchantId = this.controller.VendorInfoExtended;
		this.receiptData.compressed = this.controller.AutoGetCustomerInfo;
		this.receiptData.encrypted = this.controller.TerminalReady;
	}

	/// <summary>
	/// Shows the same resource text to the client as a display message and a detail message, then
	/// starts a DelayedReplySender on the router. Runs after a tag-96 frame when PowerCycleCheck is
	/// 1.
	/// </summary>
	private void StartPowerCycleNotice() {
		MessageBase displayText = new TextMessage2(ResourceStrings.GetString(-951410366));
		MessageBase printText = new DetailTextMessage(ResourceStrings.GetString(-951410366));
		this.SendMessage(Channel.Client, displayText, false);
		this.SendMessage(Channel.Client, printText, false);
		DelayedReplySender sender = new DelayedReplySender(this.router);
		sender.Start();
	}

	/// <summary>
	/// Used when logger.ReadFlag() blocks a request: after the notice, the PowerCycle code ends the
	/// current request through SendMessage(ControlCode).
	/// </summary>
	private void SendBlockedNotice() {
		MessageBase displayText = new TextMessage2(ResourceStrings.GetString(-951410295));
		MessageBase printText = new DetailTextMessage(ResourceStrings.GetString(-951410295));
		this.SendMessage(Channel.Client, displayText, false);
		this.SendMessage(Channel.Client, printText, false);
		this.SendMessage(ControlMessage.ControlCode.PowerCycle);
	}

	/// <summary>
	/// When prepend is true the message goes to the front of the channel queue, which Requeue uses
	/// so a deferred message is handled next. The log line for an appended message includes the
	/// current retry count.
	/// </summary>
	private void SendMessage(Channel channel, MessageBase message, bool prepend) {
		this.router.EnqueueOrPrepend(channel, message, prepend);
		if (prepend) {
			this.logger.Write(ResourceStrings.GetString(-951410230) + message.GetDescription(), false);
			return;
		}
		this.logger.Write(ResourceStrings.GetString(-951410212) + message.GetDescription() + ResourceStrings.GetString(-951410182) + this.retryCount.ToString(), false);
	}

	/// <summary>
	/// Appends to the queue and logs only messages that are not meant for the client.
	/// </summary>
	private void SendMessage(Channel channel, MessageBase message) {
		this.router.Enqueue(channel, message);
		if (channel != Channel.Client) {
			this.logger.Write(ResourceStrings.GetString(-951410679) + message.GetDescription(), false);
		}
	}

	/// <summary>
	/// Requeue defers messages only in these four states and fails the request in any other state.
	/// </summary>
	private bool IsBusy() {
		bool result = false;
		switch (this.state) {
		case SessionState.Opening:
		case SessionState.HostTransfer:
		case SessionState.CardNumber:
		case SessionState.Transaction:
			result = true;
			break;
		default:
			result = false;
			break;
		}
		return result;
	}

	/// <summary>
	/// Logs, sets the timeout for the new state and only then assigns the state, so the IndicateEot
	/// branch still sees the old state. Example: Ready to IndicateEot clears indicateEot and waits
	/// 5000, while WaitTerminal to IndicateEot with indicateEot true waits 60000.
	/// </summary>
	private void ChangeState(SessionState newState) {
		this.logger.Write(ResourceStrings.GetString(-951410659) + this.GetStateName(newState), false);
		switch (newState) {
		case SessionState.PowerOn:
		case SessionState.Ready:
			this.timeout = -1;
			this.indicateEot = (this.controller.terminalReady == 1);
			break;
		case SessionState.IndicateEot:
			if (this.state == SessionState.Ready) {
				this.indicateEot = false;
			}
			if (this.indicateEot) {
				this.timeout = 60000;
			} else {
				this.timeout = 5000;
			}
			break;
		case SessionState.Opening:
		case SessionState.HostTransfer:
		case SessionState.CardNumber:
		case SessionState.Transaction:
			this.timeout = 60000;
			break;
		case SessionState.WaitTerminal:
			this.timeout = 60000;
			break;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951410641));
			break;
		}
		this.state = newState;
	}

	/// <summary>
	/// Re-queues a message on the Session channel after a 300 ms pause, at most 10 times; the
	/// eleventh call ends the request with Timeout. A tag-91 frame, Close or the end of a request
	/// resets the count.
	/// </summary>
	private void Recall(MessageBase message) {
		if (this.recallCount < 10) {
			Thread.Sleep(300);
			this.recallCount++;
			this.SendMessage(Channel.Session, message);
			return;
		}
		this.SendMessage(ControlMessage.ControlCode.Timeout);
	}

	/// <summary>
	/// Ends the current request with the given code. notifyClient controls whether a failure control
	/// goes to the client, and sendAborted whether an Aborted display is also sent. A HostTransfer
	/// session goes back to Ready silently. Idle states report the failure without a display.
	/// </summary>
	private void SendMessage(ControlMessage.ControlCode code) {
		bool sendAborted = true;
		bool notifyClient = true;
		// The pending request and the counters are cleared before the state switch, so a later
		// Poll finds nothing to replay.
		this.pendingRequest = null;
		this.retryCount = 0;
		this.recallCount = 0;
		switch (this.state) {
		case SessionState.HostTransfer:
			this.ChangeState(SessionState.Ready);
			notifyClient = false;
			sendAborted = false;
			break;
		case SessionState.PowerOn:
		case SessionState.IndicateEot:
		case SessionState.Ready:
			sendAborted = false;
			break;
		case SessionState.CardNumber:
			this.ChangeState(SessionState.Ready);
			sendAborted = false;
			break;
		// A failure while Opening returns to PowerOn, so a new Open is needed.
		case SessionState.Opening:
			this.ChangeState(SessionState.PowerOn);
			break;
		case SessionState.Transaction:
		case SessionState.WaitTerminal:
			this.ChangeState(SessionState.Ready);
			break;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951410614));
			break;
		}
		if (notifyClient) {
			ControlMessage control = new ControlMessage(code, MessageBase.MessageKind.APP_ERROR);
			this.SendMessage(Channel.Client, control);
		}
		if (sendAborted) {
			DisplayFrame display = new DisplayFrame(DisplayFrame.DisplayKind.Aborted);
			this.SendMessage(Channel.Client, display);
		}
	}

	/// <summary>
	/// Defers a message that arrived in a state that cannot take it. In a non-busy state the
	/// request fails with InvalidState. Otherwise the state moves to a waiting state, and the
	/// message goes back to the front of the Session queue to be handled again in that state.
	/// Example: a tag-68 display during Transaction moves the session to WaitTerminal and is then
	/// forwarded to the client.
	/// </summary>
	private void Requeue(Message2 message) {
		this.logger.Write(ResourceStrings.GetString(-951410588) + message.GetDescription() + ResourceStrings.GetString(-951410560) + this.GetStateName(this.state), false);
		if (!this.IsBusy()) {
			this.SendMessage(ControlMessage.ControlCode.InvalidState);
			return;
		}
		switch (this.state) {
		case SessionState.Opening:
		case SessionState.Transaction:
			this.ChangeState(SessionState.WaitTerminal);
			break;
		case SessionState.CardNumber:
			this.ChangeState(SessionState.Ready);
			break;
		case SessionState.HostTransfer:
			this.ChangeState(SessionState.IndicateEot);
			break;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951410513));
			break;
		}
		this.SendMessage(Channel.Session, message, true);
		// With a request pending, a Poll is appended behind the deferred message so ProcessRequest
		// replays the request in the new state. After three polls the request fails with
		// RetriesExceeded.
		if (this.pendingRequest != null) {
			if (this.retryCount < 3) {
				this.retryCount++;
				PaymentRequest poll = new PaymentRequest(PaymentRequest.RequestKind.Poll);
				this.SendMessage(Channel.Session, poll, false);
				return;
			}
			this.SendMessage(ControlMessage.ControlCode.RetriesExceeded);
			return;
		}
	}

	/// <summary>
	/// Handles a Timeout message. In IndicateEot it ends the wait for the ready frame and tells the
	/// client only when terminalReady is 1. In any busy state or WaitTerminal it fails the request
	/// with Timeout; PowerOn and Ready reach the error branch.
	/// </summary>
	private void HandleEot() {
		switch (this.state) {
		case SessionState.IndicateEot:
			if (this.controller.terminalReady == 1) {
				ControlMessage control = new ControlMessage(ControlMessage.ControlCode.EotReceived, MessageBase.MessageKind.APP_TERMINAL_READY);
				this.SendMessage(Channel.Client, control);
			}
			this.ChangeState(SessionState.Ready);
			return;
		case SessionState.Opening:
		case SessionState.HostTransfer:
		case SessionState.CardNumber:
		case SessionState.Transaction:
		case SessionState.WaitTerminal:
			this.SendMessage(ControlMessage.ControlCode.Timeout);
			return;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951410469));
			return;
		}
	}

	/// <summary>
	/// Cancel and ProtocolError end the request. The three answer codes are sent to the terminal as
	/// a RequestHeader frame and resume the exchange: WaitTerminal goes to Transaction, IndicateEot
	/// goes to HostTransfer, and Transaction stays. In any other state the request ends with that
	/// code.
	/// </summary>
	private void HandleControl(ControlMessage control) {
		switch (control.GetKind()) {
		case ControlMessage.ControlCode.Cancel:
			this.SendMessage(ControlMessage.ControlCode.Cancel);
			return;
		case ControlMessage.ControlCode.ProcessedInEcr:
		case ControlMessage.ControlCode.WrongPassword:
		case ControlMessage.ControlCode.NoCustomerPresence:
		{
			byte[] frameBytes = ProtocolFrame.BuildControlFrame(control.GetKind());
			ProtocolFrame frame = new ProtocolFrame(frameBytes, frameBytes.Length);
			this.SendMessage(Channel.Terminal, frame);
			if (this.state == SessionState.WaitTerminal) {
				this.ChangeState(SessionState.Transaction);
				return;
			}
			if (this.state == SessionState.IndicateEot) {
				this.ChangeState(SessionState.HostTransfer);
				return;
			}
			if (this.state == SessionState.Transaction) {
				return;
			}
			this.SendMessage(control.GetKind());
			return;
		}
		case ControlMessage.ControlCode.ProtocolError:
			this.SendMessage(ControlMessage.ControlCode.ProtocolError);
			return;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951410445));
			return;
		}
	}

	/// <summary>
	/// Unlike ending a request, this leaves the state and recallCount untouched.
	/// </summary>
	private void ResetCounters() {
		this.pendingRequest = null;
		this.retryCount = 0;
	}

	/// <summary>
	/// Dispatches terminal frames by tag. Most tags are accepted only in certain states and
	/// otherwise go to Requeue; unknown tags fail the request with ProtocolError.
	/// </summary>
	private void HandleTerminalMessage(Message2 message) {
		switch (message.GetTag()) {
		// Tag 91 finishes the step the pending request started and forwards the frame to the
		// client; in HostTransfer the pending request is kept. In other states the frame is
		// dropped, but recallCount is always reset.
		case 91:
			if (this.state == SessionState.Transaction) {
				this.ChangeState(SessionState.WaitTerminal);
				this.ResetCounters();
				this.SendMessage(Channel.Client, message);
			} else if (this.state == SessionState.CardNumber) {
				this.ChangeState(SessionState.Ready);
				this.ResetCounters();
				this.SendMessage(Channel.Client, message);
			} else if (this.state == SessionState.HostTransfer) {
				this.ChangeState(SessionState.IndicateEot);
				this.SendMessage(Channel.Client, message);
			}
			this.recallCount = 0;
			return;
		case 68:
			// A display frame in WaitTerminal closes the transaction. It is forwarded, the session
			// then waits for the ready frame or goes straight to Ready depending on indicateEot,
			// and the terminal is acknowledged.
			if (this.state == SessionState.WaitTerminal) {
				this.SendMessage(Channel.Client, message);
				if (this.indicateEot) {
					this.ChangeState(SessionState.IndicateEot);
				} else {
					this.ChangeState(SessionState.Ready);
				}
				this.SendMessage(Channel.Terminal, new BoolStatusMessage(true));
				return;
			}
			if (this.state == SessionState.Ready || this.state == SessionState.IndicateEot) {
				this.SendMessage(Channel.Client, message);
				this.SendMessage(Channel.Terminal, new BoolStatusMessage(true));
				return;
			}
			this.Requeue(message);
			return;
		case 73:
			this.HandleFrame((ProtocolFrame)message);
			return;
		case 65:
		case 66:
			if (this.state == SessionState.WaitTerminal) {
				this.SendMessage(Channel.Client, message);
				this.SendMessage(Channel.Terminal, new BoolStatusMessage(true));
				return;
			}
			this.Requeue(message);
			return;
		case 67:
			if (this.state == SessionState.WaitTerminal) {
				// While waiting, a tag-67 result sets the receive timeout from the message; the
				// next ChangeState overrides it.
				this.timeout = ((ResultMessage)message).GetTimeout();
				this.SendMessage(Channel.Terminal, new BoolStatusMessage(true));
				return;
			}
			this.Requeue(message);
			return;
		case 98:
			this.SendMessage(ControlMessage.ControlCode.TerminalCommand);
			return;
		case 99:
			// Reply to Open: forward it, clear the pending request, reconcile the journal with two
			// tag values of the message, then wait for the terminal.
			if (this.state == SessionState.Opening) {
				this.SendMessage(Channel.Client, message);
				this.ResetCounters();
				this.journal.Reconcile(message.GetTagValue(FrameCodec.Tag1002), message.GetTagValue(FrameCodec.Tag1010));
				this.ChangeState(SessionState.WaitTerminal);
				return;
			}
			this.Requeue(message);
			return;
		case 96:
			// Resends the receipt settings and reopens; with PowerCycleCheck at 1 the client also
			// gets the power-cycle notice.
			if (this.state == SessionState.WaitTerminal) {
				this.SendMessage(Channel.Terminal, new SummaryMessage(this.receiptData));
				this.ChangeState(SessionState.Opening);
				if (this.controller.PowerCycleCheck == 1) {
					this.StartPowerCycleNotice();
				}
			} else {
				this.Requeue(message);
			}
			break;
		default:
			this.SendMessage(ControlMessage.ControlCode.ProtocolError);
			break;
		}
	}

	/// <summary>
	/// Only WaitTerminal, Ready and IndicateEot handle protocol frames; other states defer them.
	/// Every handled frame is acknowledged to the terminal, including unknown types that are only
	/// logged.
	/// </summary>
	private void HandleFrame(ProtocolFrame frame) {
		if (this.state == SessionState.WaitTerminal || this.state == SessionState.Ready || this.state == SessionState.IndicateEot) {
			switch (frame.GetMessageType()) {
			case ProtocolFrame.MessageType.HOST_DISCONNECT:
			{
				ControlMessage control = new ControlMessage(ControlMessage.ControlCode.HostDisconnected, MessageBase.MessageKind.APP_STD_RSP);
				this.SendMessage(Channel.Host, control);
				// Without indicateEot there is nothing left to wait for after a host disconnect.
				if (this.state == SessionState.IndicateEot && !this.indicateEot) {
					this.ChangeState(SessionState.Ready);
				}
				break;
			}
			case ProtocolFrame.MessageType.DATA_FROM_ITU_TO_HOST:
			{
				// Host data is cut out of the frame with a length prefix, and an unusable frame
				// fails the request. From Ready the session then waits in IndicateEot for the
				// exchange to finish.
				PayloadFrame payload = new PayloadFrame(MessageBase.ProtocolKind.HostData);
				payload.SetPayload(frame.GetDataPayload());
				if (payload.GetPayload() != null) {
					this.SendMessage(Channel.Host, payload);
					if (this.state == SessionState.Ready) {
						this.ChangeState(SessionState.IndicateEot);
					}
				} else {
					this.SendMessage(ControlMessage.ControlCode.ProtocolError);
				}
				break;
			}
			case ProtocolFrame.MessageType.TERMINAL_READY:
				if (this.state == SessionState.IndicateEot) {
					this.ChangeState(SessionState.Ready);
					ControlMessage control2 = new ControlMessage(ControlMessage.ControlCode.EotReceived, MessageBase.MessageKind.APP_TERMINAL_READY);
					this.SendMessage(Channel.Client, control2);
				} else if (this.state != SessionState.Ready && this.state != SessionState.WaitTerminal) {
					this.Requeue(frame);
				}
				break;
			case ProtocolFrame.MessageType.REPORTS_DATA_HEADER:
			case ProtocolFrame.MessageType.REC_DATA_AMOUNTS:
			case ProtocolFrame.MessageType.TURNOVER_DATA_AMOUNTS:
			case ProtocolFrame.MessageType.X_REPORT_DATA_AMOUNTS:
			case ProtocolFrame.MessageType.Z_REPORT_DATA_AMOUNTS:
			case ProtocolFrame.MessageType.INFO_FIELD:
			case ProtocolFrame.MessageType.ENCR_CARD_NUM:
			case ProtocolFrame.MessageType.ENCR_CARD_NUM_AND_ISSUER_ID:
			case ProtocolFrame.MessageType.TOPUP_DATA_FROM_ITU_TO_ECR:
			case ProtocolFrame.MessageType.TLD_RESPONSE_FROM_ITU_TO_ECR:
			case ProtocolFrame.MessageType.TLD_TERM_STAT_FROM_ITU_TO_ECR:
				// Report frames reach the client only in WaitTerminal or Ready; in IndicateEot
				// they are dropped but still acknowledged.
				if (this.state == SessionState.WaitTerminal || this.state == SessionState.Ready) {
					this.SendMessage(Channel.Client, frame);
				}
				break;
			default:
			{
				string text = ResourceStrings.GetString(-951409882) + frame.GetMessageType() + ResourceStrings.GetString(-951409841);
				this.logger.Write(text, false);
				break;
			}
			}
			this.SendMessage(Channel.Terminal, new BoolStatusMessage(true));
			return;
		}
		this.Requeue(frame);
	}

	/// <summary>
	/// Close is always accepted: the session goes back to PowerOn with everything cleared and gets
	/// an Ok reply.
	/// </summary>
	private void HandleRequest(PaymentRequest request) {
		StateMessage.MessageState result;
		if (request.GetKind() == PaymentRequest.RequestKind.Close) {
			this.ChangeState(SessionState.PowerOn);
			this.pendingRequest = null;
			this.retryCount = 0;
			this.recallCount = 0;
			result = StateMessage.MessageState.Ok;
			this.SendMessage(Channel.Reply, new StateMessage(result));
			return;
		}
		// A Poll replays the pending request without sending a reply; with nothing pending it is
		// ignored.
		if (request.GetKind() == PaymentRequest.RequestKind.Poll) {
			if (this.pendingRequest != null) {
				result = this.ProcessRequest(this.pendingRequest);
				return;
			}
		} else if (this.pendingRequest == null) {
			// When the logger flag is set, only Query and Open pass; any other request fails and
			// triggers the blocked notice.
			if (this.logger.ReadFlag() && request.GetKind() != PaymentRequest.RequestKind.Query && request.GetKind() != PaymentRequest.RequestKind.Open) {
				result = StateMessage.MessageState.Failed;
				this.SendBlockedNotice();
			} else {
				result = this.ProcessRequest(request);
				// Only accepted requests other than Query and Open become pending. They stay
				// pending until a terminal frame or a failure clears them.
				if (result == StateMessage.MessageState.Ok && request.GetKind() != PaymentRequest.RequestKind.Query && request.GetKind() != PaymentRequest.RequestKind.Open) {
					this.pendingRequest = request;
				}
			}
			// TransferAmountNoReply gets no state reply when it is handled, though it still gets
			// Busy while another request is pending.
			if (request.GetKind() != PaymentRequest.RequestKind.TransferAmountNoReply) {
				this.SendMessage(Channel.Reply, new StateMessage(result));
				return;
			}
		} else {
			result = StateMessage.MessageState.Busy;
			this.SendMessage(Channel.Reply, new StateMessage(result));
		}
	}

	/// <summary>
	/// Starts from a default result set by the state: Busy during Transaction or CardNumber,
	/// Pending during IndicateEot or HostTransfer, and Failed otherwise. Each request kind replaces
	/// it with Ok or NotOpen when its state allows. Accepted requests send their frame to the
	/// terminal and change state.
	/// </summary>
	private StateMessage.MessageState ProcessRequest(PaymentRequest request) {
		StateMessage.MessageState result;
		if (this.state == SessionState.Transaction || this.state == SessionState.CardNumber) {
			result = StateMessage.MessageState.Busy;
		} else if (this.state == SessionState.IndicateEot || this.state == SessionState.HostTransfer) {
			result = StateMessage.MessageState.Pending;
		} else {
			result = StateMessage.MessageState.Failed;
		}
		switch (request.GetKind()) {
		case PaymentRequest.RequestKind.Query:
			if (this.state != SessionState.PowerOn) {
				break;
			}
			result = StateMessage.MessageState.Ok;
			break;
		// Open prepares the receipt data and the journal, sends the summary and waits in Opening
		// for the tag-99 reply.
		case PaymentRequest.RequestKind.Open:
			if (this.state != SessionState.PowerOn) {
				break;
			}
			result = StateMessage.MessageState.Ok;
			this.FillReceiptData();
			this.journal = new TransactionJournal(this.controller.TidSupervision, this.controller.powerCycleCheck, this.logger);
			this.SendMessage(Channel.Terminal, new SummaryMessage(this.receiptData));
			this.ChangeState(SessionState.Opening);
			break;
		case PaymentRequest.RequestKind.TransferAmount:
		case PaymentRequest.RequestKind.TransferAmountNoReply:
		case PaymentRequest.RequestKind.TransferExtended:
			if (this.state == SessionState.PowerOn) {
				result = StateMessage.MessageState.NotOpen;
			}
			// In WaitTerminal a transfer is accepted only when its sequence is 12594, the value of
			// DATA_PARAMS_FROM_ITU_TO_ECR. A transfer in WaitTerminal with any other sequence
			// keeps the default Failed.
			if (this.state == SessionState.Ready || (this.state == SessionState.WaitTerminal && request.Sequence() == 12594)) {
				result = StateMessage.MessageState.Ok;
				if (request.GetKind() == PaymentRequest.RequestKind.TransferExtended) {
					this.SendMessage(Channel.Terminal, new AckMessage(request));
				} else {
					this.SendMessage(Channel.Terminal, new ParamsFrame(request));
				}
				this.ChangeState(SessionState.Transaction);
			}
			break;
		case PaymentRequest.RequestKind.Administration:
			if (this.state == SessionState.PowerOn) {
				result = StateMessage.MessageState.NotOpen;
				break;
			}
			if (this.state != SessionState.Ready && this.state != SessionState.WaitTerminal) {
				break;
			}
			result = StateMessage.MessageState.Ok;
			this.SendMessage(Channel.Terminal, new ReceiptMessage(request));
			this.ChangeState(SessionState.Transaction);
			break;
		case PaymentRequest.RequestKind.SendPacket:
			if (this.state == SessionState.PowerOn) {
				result = StateMessage.MessageState.NotOpen;
			}
			// SendPacket is accepted only in Ready; in PowerOn it reports NotOpen.
			if (this.state != SessionState.Ready) {
				break;
			}
			new PacketBuilder(request);
			result = StateMessage.MessageState.Ok;
			this.SendMessage(Channel.Terminal, new PacketBuilder(request));
			this.ChangeState(SessionState.Transaction);
			break;
		case PaymentRequest.RequestKind.Reversal:
			if (this.state == SessionState.PowerOn) {
				result = StateMessage.MessageState.NotOpen;
			}
			// Reversal is accepted only in WaitTerminal.
			if (this.state != SessionState.WaitTerminal) {
				break;
			}
			result = StateMessage.MessageState.Ok;
			this.SendMessage(Channel.Terminal, new ResponseMessage(request));
			this.ChangeState(SessionState.Transaction);
			break;
		case PaymentRequest.RequestKind.SendFrame:
		{
			if (this.state == SessionState.PowerOn) {
				result = StateMessage.MessageState.NotOpen;
				break;
			}
			if (this.state != SessionState.Ready && this.state != SessionState.WaitTerminal) {
				break;
			}
			ProtocolFrame frame = new ProtocolFrame(request);
			result = StateMessage.MessageState.Ok;
			this.SendMessage(Channel.Terminal, frame);
			// From Ready, card-number requests and payment records run as Transaction and anything
			// else as CardNumber; from WaitTerminal every frame runs as Transaction.
			if (this.state == SessionState.Ready) {
				if (frame.GetMessageType() == ProtocolFrame.MessageType.REQ_ENCR_CARD_NUM || frame.GetMessageType() == ProtocolFrame.MessageType.REQ_ENCR_CARD_NUM_AND_ISSUER_ID || FrameCodec.IsPaymentRecord(request)) {
					this.ChangeState(SessionState.Transaction);
					break;
				}
				this.ChangeState(SessionState.CardNumber);
				break;
			}
			this.ChangeState(SessionState.Transaction);
			break;
		}
		case PaymentRequest.RequestKind.Poll:
			break;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951409825));
			break;
		}
		return result;
	}

	/// <summary>
	/// Host data in IndicateEot or WaitTerminal is wrapped with ReplyHeader and sent to the
	/// terminal, and the state moves to HostTransfer or Transaction. During Transaction it is
	/// re-queued through Recall until the terminal is free; in Ready it is dropped.
	/// </summary>
	private void HandleHostData(PayloadFrame data) {
		switch (this.state) {
		case SessionState.IndicateEot:
		case SessionState.WaitTerminal:
		{
			int length = 0;
			if (this.state == SessionState.IndicateEot) {
				this.ChangeState(SessionState.HostTransfer);
			} else {
				this.ChangeState(SessionState.Transaction);
			}
			// frameBuffer is passed by ref and may be replaced. The new frame copies only length
			// bytes, so the shared buffer can be reused.
			ProtocolFrame.BuildReplyHeader(data.GetPayload(), data.GetPayload().Length, ref this.frameBuffer, ref length);
			ProtocolFrame frame = new ProtocolFrame(this.frameBuffer, length);
			this.SendMessage(Channel.Terminal, frame);
			break;
		}
		case SessionState.Transaction:
			this.Recall(data);
			break;
		case SessionState.Ready:
			break;
		default:
			ErrorText.ThrowError(ResourceStrings.GetString(-951409780) + this.GetStateName(this.state));
			break;
		}
	}

	/// <summary>
	/// Blocks on the Session channel with the timeout set by the last state change and hands each
	/// message to its handler. The loop ends quietly only when the thread is aborted; any other
	/// exception leaves it.
	/// </summary>
	internal void RunReceiveLoop() {
		MessageBase message = null;
		try {
			for (;;) {
				this.router.Receive(Channel.Session, ref message, this.timeout);
				switch (message.GetProtocolKind()) {
				case MessageBase.ProtocolKind.Request:
					this.logger.Write(ResourceStrings.GetString(-951409746) + message.GetDescription(), false);
					this.HandleRequest((PaymentRequest)message);
					break;
				case MessageBase.ProtocolKind.HostData:
					this.HandleHostData((PayloadFrame)message);
					break;
				case MessageBase.ProtocolKind.Frame:
					this.logger.Write(ResourceStrings.GetString(-951409746) + message.GetDescription(), false);
					this.HandleTerminalMessage((Message2)message);
					break;
				case MessageBase.ProtocolKind.Timeout:
					this.HandleEot();
					break;
				case MessageBase.ProtocolKind.Control:
					this.HandleControl((ControlMessage)message);
					break;
				case MessageBase.ProtocolKind.Log:
					this.logger.Write(message.GetText() ?? string.Empty, false);
					break;
				default:
					ErrorText.ThrowError(ResourceStrings.GetString(-951409760));
					break;
				}
			}
		} catch (ThreadAbortException) {
		}
	}
}
