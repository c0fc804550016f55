namespace BC_frmScanMain
{
	/// <summary>
	/// A struct, so assigning it copies every field; string fields start out null.
	/// </summary>
	public struct BcProduct 
	{
		public int	StoreNo;			// DEPARTEMENT
		public int	CliNo;
		public string	LineCode;		// REGIE
		public string	ItemCode;
		public int		ProdNo;
		public string	ProdDescr1;
		public string	ProdDescr2;
		public string	UPC;			// UPC
		public string	UpcPkgScan;		// UPC DERNIERE SCAN
		public string	Pack_Descr1;	// Description 1 du package
		public string	Pack_Descr2;	// Description 2 du package
		public int		PackQty;		//	Qte dans le package
		public string	PackUnit;
		public bool		IsKit;
		public double	SellPrice;
		public int		qtyStock;
	}
}
