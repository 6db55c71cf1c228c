/*
 * Composes a mail message with subject, body, recipients and attachment paths, and passes it to
 * MAPISendMail from MAPI32.DLL on a dedicated STA background thread. The static Send methods build
 * the message through Create and then call Show. Show starts the worker and blocks until
 * ShowDialog sets sentSignal, which happens just before SendMail, so the caller resumes once the
 * native structures are ready rather than when the native call returns. Unmanaged memory for
 * recipients and attachments is allocated before SendMail and released after it. Failures reach
 * the caller through the onError callback instead of exceptions.
 */
namespace A
{
	internal class MapiMail {
		string subject;
		string body;
		readonly MapiRecipientCollection recipients;
		/// <summary>
		/// Holds file paths as strings; AllocAttachments reads each entry with an "as string" cast.
		/// </summary>
		readonly System.Collections.ArrayList attachments;
		/// <summary>
		/// Set by the worker thread before SendMail and awaited by Show.
		/// </summary>
		readonly System.Threading.ManualResetEvent sentSignal;

		public MapiMail() {
			attachments = new System.Collections.ArrayList();
			recipients = new MapiRecipientCollection();
			sentSignal = new System.Threading.ManualResetEvent(false);
		}
		public MapiMail(string subject) : this() {
			this.subject = subject;
		}
		public MapiMail(string subject, string body) : this() {
			this.subject = subject;
			this.body = body;
		}

		/// <summary>
		/// Adds the recipient with the default To kind only when it is non-empty, then blocks in
		/// Show until the worker has prepared the message.
		/// </summary>
		public static void Send(string recipient, string subject, string body, string[] files, System.Action<string> onError) {
			MapiMail mail = MapiMail.Create(subject, body, files);
			if(!string.IsNullOrEmpty(recipient)) {
				mail.Recipients.Add(new MapiRecipient(recipient));
			}
			mail.Show(onError);
		}
		public static void Send(string subject, string body, string[] files, System.Action<string> onError) {
			MapiMail mail = MapiMail.Create(subject, body, files);
			mail.Show(onError);
		}
		/// <summary>
		/// Only paths that exist at this moment are attached, and missing ones are dropped without
		/// error. files must not be null, because foreach over null throws.
		/// </summary>
		static MapiMail Create(string subject, string body, string[] files) {
			MapiMail mail = new MapiMail(subject, body);
			foreach(string file in files) {
				if(System.IO.File.Exists(file)) {
					mail.Attachments.Add(file);
				}
			}
			return mail;
		}
		public string Subject { get { return subject; } set { subject = value; } }
		public string Body { get { return body; } set { body = value; } }

		public MapiRecipientCollection Recipients { get { return recipients; } }
		public System.Collections.ArrayList Attachments { get { return attachments; } }

		/// <summary>
		/// As a background thread the worker does not keep the process alive. Reset puts the event
		/// back to unsignaled, so a later Show on the same instance waits again.
		/// </summary>
		public void Show(System.Action<string> onError) {
			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ShowDialog));
			thread.IsBackground = true;
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start(onError);
			sentSignal.WaitOne();
			sentSignal.Reset();
		}

		/// <summary>
		/// state is the onError callback that Show passed to Thread.Start.
		/// </summary>
		void ShowDialog(object state) {
			bool signalled = false;
			try {
				// The using block frees the recipient array even when SendMail throws.
				using(MapiRecipientCollection.NativeList recipientList = recipients.CreateNativeList()) {
					MapiNative.MapiMessage objMapi = new MapiNative.MapiMessage();
					objMapi.Subject = subject;
					objMapi.NoteText = body;
					objMapi.Recips = recipientList.Pointer;
					objMapi.RecipCount = recipients.Count;
					if (attachments.Count > 0) {
						objMapi.Files = this.AllocAttachments(out objMapi.FileCount);
					}
					// Signalling before SendMail releases Show while the native call may still be
					// waiting on the user.
					sentSignal.Set();
					signalled = true;
					int d = MapiNative.SendMail(System.IntPtr.Zero, System.IntPtr.Zero, objMapi, MapiNative.MapiLogonUI | 8, 0);
					if (attachments.Count > 0) {
						this.FreeAttachments(objMapi);
					}

					// Codes 0, 1 and 2 pass silently; any other return code is turned into a
					// message by ReportError.
					if((d != 0) && (d != 1) && (d != 2)) {
						this.ReportError(d, (System.Action<string>)state);
					}
				}
			} catch (System.Exception) {
				// An exception before the signal would leave Show waiting forever, so the event is
				// set here; if it was already set, it is not set again.
				if(!signalled) {
					sentSignal.Set();
				}
				((System.Action<string>)state).Invoke(DM.A(23390));
			}
		}

		/// <summary>
		/// DestroyStructure frees the strings that StructureToPtr allocated in each element, and
		/// FreeHGlobal then frees the block. A zero pointer, as left for no attachments or more
		/// than 100, frees nothing.
		/// </summary>
		void FreeAttachments(MapiNative.MapiMessage message) {
			if(message.Files != System.IntPtr.Zero) {
				System.Type objAttachmentType = typeof(MapiFileDesc);
				int iAttachmentSize = System.Runtime.InteropServices.Marshal.SizeOf(objAttachmentType);
				long iOffset = message.Files.ToInt64();
				for (int i = 0; i < message.FileCount; i++) {
					System.Runtime.InteropServices.Marshal.DestroyStructure(new System.IntPtr(iOffset), objAttachmentType);
					iOffset += iAttachmentSize;
				}
				System.Runtime.InteropServices.Marshal.FreeHGlobal(message.Files);
			}
		}

		/// <summary>
		/// Lays out one MapiFileDesc per attachment in a single unmanaged block. With three
		/// attachments of marshaled size S, the block is 3×S bytes, with elements at offsets 0, S
		/// and 2S. With no attachments or more than 100, it returns zero and a count of zero, so no
		/// files are passed.
		/// </summary>
		System.IntPtr AllocAttachments(out int iCount) {
			iCount = 0;
			if(attachments == null) {
				return System.IntPtr.Zero;
			}
			if(attachments.Count <= 0 || attachments.Count > 100) {
				return System.IntPtr.Zero;
			}
			System.Type objAttachmentType = typeof(MapiFileDesc);
			int iAttachmentSize = System.Runtime.InteropServices.Marshal.SizeOf(objAttachmentType);
			System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(attachments.Count * iAttachmentSize);
			MapiFileDesc objAttachment = new MapiFileDesc();
			// One managed descriptor is reused for every element. fDeleteOld is false because
			// freshly allocated memory holds no earlier strings to free.
			objAttachment.Position = -1;
			long iOffset = ptr.ToInt64();
			for (int i = 0; i < attachments.Count; i++) {
				string strAttachmentFileName = attachments[i] as string;
				// The display name is the file-name part of the path, so "dir\report.txt" is shown
				// as "report.txt".
				objAttachment.FileName = System.IO.Path.GetFileName(strAttachmentFileName);
				objAttachment.PathName = strAttachmentFileName;
				System.Runtime.InteropServices.Marshal.StructureToPtr(objAttachment, new System.IntPtr(iOffset), false);
				iOffset += iAttachmentSize;
			}
			iCount = attachments.Count;
			return ptr;
		}

		/// <summary>
		/// A code with no case, such as 7, leaves the message empty, so onError receives only the
		/// fixed prefix.
		/// </summary>
		void ReportError(int code, System.Action<string> onError) {
			string errMsg = string.Empty;
			int objErrCode = code;
			switch(objErrCode) {
				case 1 : errMsg = DM.A(23429); break;
				case 2 : errMsg = DM.A(23456); break;
				case 3 : errMsg = DM.A(23483); break;
				case 4 : errMsg = DM.A(23512); break;
				case 5 : errMsg = DM.A(23533); break;
				case 6 : errMsg = DM.A(23574); break;
				case 8 : errMsg = DM.A(23607); break;
				case 9 : errMsg = DM.A(23644); break;
				case 10 : errMsg = DM.A(23675); break;
				case 11 : errMsg = DM.A(23716); break;
				case 12 : errMsg = DM.A(23759); break;
				case 13 : errMsg = DM.A(23808); break;
				case 14 : errMsg = DM.A(23859); break;
				case 15 : errMsg = DM.A(23896); break;
				case 16 : errMsg = DM.A(23935); break;
				case 17 : errMsg = DM.A(23960); break;
				case 18 : errMsg = DM.A(23993); break;
				case 19 : errMsg = DM.A(24024); break;
				case 20 : errMsg = DM.A(24057); break;
				case 21 : errMsg = DM.A(24096); break;
				case 22 : errMsg = DM.A(24137); break;
				case 23 : errMsg = DM.A(24168); break;
				case 24 : errMsg = DM.A(24201); break;
				case 25 : errMsg = DM.A(24242); break;
				case 26 : errMsg = DM.A(24281); break;
				case 999 : errMsg = DM.A(24310); break;
				case 998 : errMsg = DM.A(24333); break;
			}
			onError(DM.A(24370) + errMsg);
		}

		/// <summary>
		/// These values are cast directly into MapiRecipDesc.RecipClass by MapiRecipient.ToNative.
		/// </summary>
		public enum RecipientKind {
			To = 1,
			Cc = 2,
			Bcc = 3
		}

		/// <summary>
		/// Sequential layout keeps the fields in declared order when marshaled, so reordering or
		/// adding fields changes the native structure sent with the message.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		class MapiFileDesc {
			public int Reserved;
			public int Flags;
			public int Position;
			public string PathName;
			public string FileName;
			public System.IntPtr FileType = System.IntPtr.Zero;
		}
		internal class MapiNative {
			public const int MapiLogonUI = 1;

			[System.Runtime.InteropServices.DllImport("MAPI32.DLL", EntryPoint = "MAPILogon", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
			public static extern int Logon(System.IntPtr uiParam, string profileName, string password, int flags,
					int reserved, ref System.IntPtr session);

			[System.Runtime.InteropServices.DllImport("MAPI32.DLL", EntryPoint = "MAPISendMail")]
			public static extern int SendMail(System.IntPtr session, System.IntPtr uiParam, MapiMessage message, int flags,
					int reserved);

			/// <summary>
			/// The private constructor keeps this holder of native declarations from being
			/// instantiated.
			/// </summary>
			MapiNative() { }

			/// <summary>
			/// SendMail takes this as a class, so it is marshaled by reference, and its field order
			/// must stay as declared.
			/// </summary>
			[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
			internal class MapiMessage {
				public int Reserved;
				public string Subject;
				public string NoteText;
				public string MessageType;
				public string DateReceived;
				public string ConversationId;
				public int Flags;
				public System.IntPtr Originator = System.IntPtr.Zero;
				public int RecipCount;
				public System.IntPtr Recips = System.IntPtr.Zero;
				public int FileCount;
				public System.IntPtr Files = System.IntPtr.Zero;
			}

			/// <summary>
			/// The Ansi charset marshals Name and Address as single-byte strings.
			/// </summary>
			[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
					CharSet = System.Runtime.InteropServices.CharSet.Ansi)] internal class MapiRecipDesc {
				public int Reserved;
				public int RecipClass;
				public string Name = null;
				public string Address = null;
				public int EIDSize;
				public System.IntPtr EntryId = System.IntPtr.Zero;
			}
		}
	}
}
