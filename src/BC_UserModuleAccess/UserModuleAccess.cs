/*
 * Holds a user's module rights as two integer bitmaps and exposes each bit as a boolean property.
 * The module bitmap is replaced as a whole through SetAccess and is only read back; the picking
 * bitmap starts at zero and is changed one bit at a time through its property setters. The two
 * bitmaps are separate, so a picking bit keeps its value whether or not the Picking module bit is
 * set.
 */
namespace BC_UserModuleAccess
{
	/// <summary>
	/// UserModuleAccess.
	/// </summary>
	public class UserModuleAccess
	{
		#region Members

			/// <summary>
			/// One bit per module in userAccessBitmap; bits above 0x0010 are stored by SetAccess
			/// but read by no property.
			/// </summary>
			private const int AccessBitmapFreeInventory = 0x0001;
			private const int AccessBitmapCyclicInventory = 0x0002;
			private const int AccessBitmapReception = 0x0004;
			private const int AccessBitmapGeneral = 0x0008;
			private const int AccessBitmapPicking = 0x0010;

			/// <summary>
			/// These reuse the values 0x0001 to 0x0010 but apply to userPickingAccessBitmap, so
			/// they never clash with the module bits.
			/// </summary>
			private const int PickingAccessBitmapInvoice = 0x0001;
			private const int PickingAccessBitmapBOConfirmation = 0x0002;
			private const int PickingAccessBitmapInventoryAdjustment = 0x0004;
			private const int PickingAccessBitmapTransferExpedition = 0x0008;
			private const int PickingAccessBitmapReturn = 0x0010;
			private int userAccessBitmap;
			/// <summary>
			/// Zero until a setter runs, so every picking property reads false on a new instance.
			/// </summary>
			private int userPickingAccessBitmap;
			
			/// <summary>
			/// Overwrites every module bit at once, e.g. SetAccess(0x0015) makes FreeInventory,
			/// Reception and Picking true and the other two false.
			/// </summary>
			public void SetAccess (int aAccess)
			{
				this.userAccessBitmap = aAccess;
			}

			public bool FreeInventory
			{
				get
				{
					// True only when this flag's bit is set, whatever the other bits hold.
					return ((this.userAccessBitmap & UserModuleAccess.AccessBitmapFreeInventory) == UserModuleAccess.AccessBitmapFreeInventory);
				}
			} // FreeInventory
			
			public bool CyclicInventory
			{
				get
				{
					return ((this.userAccessBitmap & UserModuleAccess.AccessBitmapCyclicInventory) == UserModuleAccess.AccessBitmapCyclicInventory);
				}
			} // CyclicInventory
			
			public bool Reception
			{
				get
				{
					return ((this.userAccessBitmap & UserModuleAccess.AccessBitmapReception) == UserModuleAccess.AccessBitmapReception);
				}
			} // Reception

			public bool General
			{
				get
				{
					return ((this.userAccessBitmap & UserModuleAccess.AccessBitmapGeneral) == UserModuleAccess.AccessBitmapGeneral);
				}
			} // General

			public bool Picking
			{
				get
				{
					return ((this.userAccessBitmap & UserModuleAccess.AccessBitmapPicking) == UserModuleAccess.AccessBitmapPicking);
				}
			} // Picking

			public bool PickingInvoice
			{
				get
				{
					return ((this.userPickingAccessBitmap & UserModuleAccess.PickingAccessBitmapInvoice) == UserModuleAccess.PickingAccessBitmapInvoice);
				}
				set
				{
					// True ORs the bit in and false clears it with the complement mask, leaving
					// the other picking bits alone; e.g. from 0x0003, PickingInvoice = false gives
					// 0x0002.
					if (value)
						this.userPickingAccessBitmap |= UserModuleAccess.PickingAccessBitmapInvoice;
					else
						this.userPickingAccessBitmap &= ~UserModuleAccess.PickingAccessBitmapInvoice;
				}
			} // PickingInvoice

			public bool PickingBOConfirmation
			{
				get
				{
					return ((this.userPickingAccessBitmap & UserModuleAccess.PickingAccessBitmapBOConfirmation) == UserModuleAccess.PickingAccessBitmapBOConfirmation);
				}
				set
				{
					if (value)
						this.userPickingAccessBitmap |= UserModuleAccess.PickingAccessBitmapBOConfirmation;
					else
						this.userPickingAccessBitmap &= ~UserModuleAccess.PickingAccessBitmapBOConfirmation;
				}
			} // BOConfirmation

			public bool PickingInventoryAdjustment
			{
				get
				{
					return ((this.userPickingAccessBitmap & UserModuleAccess.PickingAccessBitmapInventoryAdjustment) == UserModuleAccess.PickingAccessBitmapInventoryAdjustment);
				}
				set
				{
					if (value)
						this.userPickingAccessBitmap |= UserModuleAccess.PickingAccessBitmapInventoryAdjustment;
					else
						this.userPickingAccessBitmap &= ~UserModuleAccess.PickingAccessBitmapInventoryAdjustment;
				}
			} // InventoryAdjustment

			public bool PickingTransferExpedition
			{
				get
				{
					return ((this.userPickingAccessBitmap & UserModuleAccess.PickingAccessBitmapTransferExpedition) == UserModuleAccess.PickingAccessBitmapTransferExpedition);
				}
				set
				{
					if (value)
						this.userPickingAccessBitmap |= UserModuleAccess.PickingAccessBitmapTransferExpedition;
					else
						this.userPickingAccessBitmap &= ~UserModuleAccess.PickingAccessBitmapTransferExpedition;
				}
			} // TransferExpedition

			public bool PickingReturn
			{
				get
				{
					return ((this.userPickingAccessBitmap & UserModuleAccess.PickingAccessBitmapReturn) == UserModuleAccess.PickingAccessBitmapReturn);
				}
				set
				{
					if (value)
						this.userPickingAccessBitmap |= UserModuleAccess.PickingAccessBitmapReturn;
					else
						this.userPickingAccessBitmap &= ~UserModuleAccess.PickingAccessBitmapReturn;
				}
			} // Return

		#endregion
	} // UserModuleAccess
}
