/*
 * Represents one mail recipient and a collection of them. It converts the collection into a
 * contiguous unmanaged array of MapiRecipDesc structures, and MapiMail points its native message
 * at that array. A NativeList owns the memory from construction until Dispose, so its Pointer is
 * valid only between the two calls.
 */
namespace A
{
	/// <summary>
	/// MAPI收件人描述结构
	/// </summary>
	internal class MapiRecipient
	{
		public string Address;
		public string DisplayName;
		/// <summary>
		/// Defaults to To; only the constructors that take a kind change it.
		/// </summary>
		public MapiMail.RecipientKind Kind = MapiMail.RecipientKind.To;

#region Construtors

		public MapiRecipient(string strAddress) 
		{
			this.Address = strAddress;
		}

		public MapiRecipient(string strAddress, string strDisplayName)
		{
			this.Address = strAddress;
			this.DisplayName = strDisplayName;
		}

		public MapiRecipient(string strAddress, MapiMail.RecipientKind objRecipientKind) 
		{
			this.Address = strAddress;
			this.Kind = objRecipientKind;
		}

		public MapiRecipient(string strAddress, string strDisplayName, MapiMail.RecipientKind objRecipientKind) 
		{ 
			Address = strAddress; 
			this.DisplayName = strDisplayName; 
			this.Kind = objRecipientKind; 
		}
#endregion
		/// <summary>
		/// Without a display name the address is sent as the Name and Address stays null; with one,
		/// both fields are filled.
		/// </summary>
		internal MapiMail.MapiNative.MapiRecipDesc ToNative() 
		{
			MapiMail.MapiNative.MapiRecipDesc objRecip = new MapiMail.MapiNative.MapiRecipDesc();
			if(DisplayName == null) {
				objRecip.Name = this.Address; 
			}else{			
				objRecip.Name = DisplayName; 
				objRecip.Address = this.Address; 
			}
			
			objRecip.RecipClass = (int)this.Kind; 
			return objRecip; 
		}
	}

	/// <summary>
	/// MAPI收件人描述结构列表
	/// </summary>
	internal class MapiRecipientCollection : System.Collections.CollectionBase
	{
		public MapiRecipientCollection() {  }

		/// <summary>
		/// Every Add overload ends here, so address strings are always wrapped in a new
		/// MapiRecipient before they are stored.
		/// </summary>
		public void Add(MapiRecipient recipient) {
			List.Add(recipient);
		}

		public void Add(string strAddress) {
			this.Add(new MapiRecipient(strAddress));
		}

		public void Add(string strAddress, string strDisplayName) {
			this.Add(new MapiRecipient(strAddress, strDisplayName));
		}

		public void Add(string strAddress, MapiMail.RecipientKind objRecipientKind) {
			this.Add(new MapiRecipient(strAddress, objRecipientKind));
		}

		public void Add(string strAddress, string strDisplayName, MapiMail.RecipientKind objRecipientKind) {
			this.Add(new MapiRecipient(strAddress, strDisplayName, objRecipientKind));
		} 

		public MapiRecipient this[int index] {
			get { return (MapiRecipient)List[index]; }
		}

		internal NativeList CreateNativeList() {
			return new NativeList(this);
		} 

		/// <summary>
		/// 将收件人描述结构列表转化为指向收件人描述结构列表的内存句柄
		/// </summary>
		internal struct NativeList : System.IDisposable
		{
			System.IntPtr pointer; 
			int count;

			public NativeList(MapiRecipientCollection recipients) {
				// The count is captured at construction and reused by Dispose, so recipients added
				// later are not in the array.
				this.count = recipients.Count;
				// An empty collection allocates nothing and yields a zero pointer, which Dispose
				// then skips.
				if(count == 0) {
					this.pointer = System.IntPtr.Zero; 
					return; 
				}

				int iRecipDescSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MapiMail.MapiNative.MapiRecipDesc)); 
				// One block holds the descriptors back to back, so two recipients of marshaled
				// size S are written at offsets 0 and S.
				this.pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(count * iRecipDescSize); 

				long iOffset = this.pointer.ToInt64(); 
				MapiMail.MapiNative.MapiRecipDesc objMarsRecipDesc; 
				MapiRecipient objRecipient; 

				foreach(object item in recipients) { 
					objRecipient = (MapiRecipient)item; 
					objMarsRecipDesc = objRecipient.ToNative(); 
					System.Runtime.InteropServices.Marshal.StructureToPtr(objMarsRecipDesc, new System.IntPtr(iOffset), false); 
					iOffset += iRecipDescSize; 
				} 
			} 

			/// <summary>
			/// 获取收件人描述结构列表的内存句柄
			/// </summary>
			public System.IntPtr Pointer {
				get { 
					return this.pointer; 
				}
			}

			#region IDisposable 成员
			/// <summary>
			/// 释放收件人描述结构列表的内存句柄
			/// </summary>
			public void Dispose() {
				// DestroyStructure frees the strings marshaled into each descriptor before the
				// block itself is freed. Clearing pointer and count makes a second Dispose on the
				// same value do nothing.
				if(this.pointer != System.IntPtr.Zero) { 
					System.Type RecipDescType = typeof(MapiMail.MapiNative.MapiRecipDesc); 
					int iRecipDescSize = System.Runtime.InteropServices.Marshal.SizeOf(RecipDescType); 
					long iOffset = this.pointer.ToInt64(); 
					for (int i = 0; i < this.count; i++) { 
						System.Runtime.InteropServices.Marshal.DestroyStructure(new System.IntPtr(iOffset), RecipDescType); 
						iOffset += iRecipDescSize; 
					} 

					System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer); 
					pointer = System.IntPtr.Zero;
					count = 0; 
				} 
			}
			#endregion
		} 
	} 
}
