namespace BC_StoreAccess 
{
    
    /// <summary>
    /// Holds the store's function-access bitmask received from the server and exposes one flag per
    /// store function. Each property tests a single bit. For example, a value of 0x104 makes
    /// Inventory and PriceChecker true and every other flag false.
    /// </summary>
    public class StoreAccess
    {
                
        const int AccessBitmapReceptionOrder = 0x01;             // 0000 0001
        const int AccessBitmapReceptionTransfer = 0x02;             // 0000 0010
        const int AccessBitmapInventory = 0x04;             // 0000 0100
        const int AccessBitmapPickupOrder = 0x08;             // 0000 1000
        const int AccessBitmapPickupTransfer = 0x10;             // 0001 0000
        const int AccessBitmapPickupReturn = 0x20;             // 0010 0000
        const int AccessBitmapBinLocation = 0x40;             // 0100 0000
        const int AccessBitmapInvoicePOS = 0x80;             // 1000 0000
        const int AccessBitmapPriceChecker = 0x100;             // 1 0000 0000
        

        /// <summary>
        /// Zero until SetAccess is called, so every flag reads false before the server answer is
        /// applied.
        /// </summary>
        int storeAccessBitmap;
        // Method to read the bitmap int set from the server
        public void SetAccess(int aAccess)
        {
            // The value is stored as is. Bits with no matching constant are kept but never
            // reported.
            storeAccessBitmap = aAccess;
        }
                
        public bool ReceptionOrder
        {   get
            {
                // Comparing with the mask itself, rather than with nonzero, still works because
                // each mask has exactly one bit set.
                return (storeAccessBitmap & AccessBitmapReceptionOrder) == AccessBitmapReceptionOrder; // Mask of bitmask, see if we isolated what we want
            } 
        }
        public bool ReceptionTransfer
        {   get
            {
                return (storeAccessBitmap & AccessBitmapReceptionTransfer) == AccessBitmapReceptionTransfer; // Mask of bitmask, see if we isolated what we want
            } 
        }
        public bool Inventory
        {   get
            {
                return (storeAccessBitmap & AccessBitmapInventory) == AccessBitmapInventory; // Mask of bitmask, see if we isolated what we want
            } 
        }
        public bool PickupOrder
        {   get
            {
                return (storeAccessBitmap & AccessBitmapPickupOrder) == AccessBitmapPickupOrder; // Mask of bitmask, see if we isolated what we want
            } 
        }

        public bool PickupTransfer
        {   get
            {
                return (storeAccessBitmap & AccessBitmapPickupTransfer) == AccessBitmapPickupTransfer; // Mask of bitmask, see if we isolated what we want
            } 
        }
        public bool PickupReturn
        {   get
            {
                return (storeAccessBitmap & AccessBitmapPickupReturn) == AccessBitmapPickupReturn; // Mask of bitmask, see if we isolated what we want
            } 
        }

        public bool InvoicePOS
        {
            get
            {
                return (storeAccessBitmap & AccessBitmapInvoicePOS) == AccessBitmapInvoicePOS; // Mask of bitmask, see if we isolated what we want
            }
        }
        public bool PriceChecker
        {
            get
            {
                return (storeAccessBitmap & AccessBitmapPriceChecker) == AccessBitmapPriceChecker; // Mask of bitmask, see if we isolated what we want
            }
        }
    }
}
