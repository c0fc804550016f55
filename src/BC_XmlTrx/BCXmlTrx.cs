/*
 * Builds and parses the XML messages a scanner exchanges with a server. The request builders each
 * return a document as a list of strings, one XML line per element. Each has a Header with System
 * BC and a Type, usually a StoredProc, and parameters under Info; every string value is escaped
 * through XmlText first. The Receive parsers read fields under the response root's Result element.
 * Instead of throwing, they turn failures into a return code or default, set an error message, and
 * hand values back through out parameters. The methods keep no state between calls.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using BC_frmScanMain;

namespace BC_XmlTrx
{
    public class BCXmlTrx
    {
        /// <summary>
        /// Language codes compared against the LNG value in the login response to choose the
        /// message text.
        /// </summary>
        private const int LNG_ENGLISH   = 1;
        private const int LNG_FRENCH    = 2;
        public static int FNewSeqNo;

        public static void InitBCXmlTrx()
        {

        }

        /// <summary>
        /// Returns the server's LoginResult code and sets pErrMsg and pLng. Codes 0 to 3 are known,
        /// and 5 means the response could not be read.
        /// </summary>
        public static int ReceiveLoginRespXml(XmlDocument pDocReceived, out string pErrMsg, out int pLng)
        {
            int                     vAccessResult = 0;
            // Assigned before the try so the out parameter is set on every path. If LNG fails to
            // parse, the English default stays.
            pLng = LNG_ENGLISH;
            string                  vErrMsg = string.Empty;
            
            try
            {
                XmlNode xmlMain = pDocReceived.DocumentElement;
                String vResult = "";
                XmlNode vResultNode = xmlMain.SelectSingleNode("Result");
                vResult = vResultNode.SelectSingleNode("LoginResult").InnerText;
                vAccessResult = Convert.ToInt32(vResult);
                // LoginResult is converted before LNG. A bad LNG after a good result still ends in
                // the catch, so the result code is replaced by 5.
                pLng = Convert.ToInt16(vResultNode.SelectSingleNode("LNG").InnerText);

                // Any code outside 0 to 3 is returned as-is with an empty message.
                switch (vAccessResult)
                {
                    case 0:
                        vErrMsg = "";
                        break;
                    case 1:
                        // Any language value other than 1, not only 2, selects the French text.
                        if (pLng == LNG_ENGLISH)
                            vErrMsg = "User Code is Invalid";
                        else
                            vErrMsg = "Code usager invalide";
                        break;
                    case 2:
                        if (pLng == LNG_ENGLISH)
                            vErrMsg = "Invalid password";
                        else
                            vErrMsg = "Mot de passe invalide";
                        break;
                    case 3:
                        if (pLng == LNG_ENGLISH)
                            vErrMsg = "User don't have store access";
                        else
                            vErrMsg = "L'usager n'a pas les accès magasin";
                        break;
                }
            }
            catch (Exception ex)
            {
                // A missing Result or LoginResult node, or non-numeric text, lands here. The
                // exception text becomes the message and 5 is the result.
                vErrMsg = ex.Message;
                vAccessResult = 5;
            }

            pErrMsg = vErrMsg;

            return vAccessResult;
        }

        /// <summary>
        /// Returns the ACCESS value and sets the ACCESS_MOD and OBJ_SEC_VERIFIED numbers through
        /// out parameters. If anything fails to read, it returns 0 with all outs zeroed.
        /// </summary>
        public static int ReceiveUserAccessRespXml(XmlDocument pDocReceived, out int pObjSec, out int pObjSecVerified, out string pErrMsg)
        {
            try
            {
                XmlNode xmlMain = pDocReceived.DocumentElement;
                String vResult = "0";
                XmlNode vResultNode = xmlMain.SelectSingleNode("Result");
                vResult = vResultNode.SelectSingleNode("ACCESS").InnerText;

                int vUserAccess = 0;

                // A non-numeric ACCESS value quietly becomes 0 with no error message. A missing
                // ACCESS node already threw above and goes to the outer catch instead.
                try
                {
                    vUserAccess = Convert.ToInt32(vResult);
                }
                catch 
                {
                    vUserAccess = 0;
                }

                pErrMsg = "";
                // A bad ACCESS_MOD or OBJ_SEC_VERIFIED value throws into the outer catch. The
                // parsed access is then discarded and 0 is returned.
                pObjSec = Convert.ToInt32(vResultNode.SelectSingleNode("ACCESS_MOD").InnerText);
                pObjSecVerified = Convert.ToInt16(vResultNode.SelectSingleNode("OBJ_SEC_VERIFIED").InnerText);

                return vUserAccess;
            }
            catch (Exception exErr)
            {
                pErrMsg = exErr.Message;
                pObjSec = 0;
                pObjSecVerified = 0;
                return 0;
            }
        }

        /// <summary>
        /// Returns the store number and sets both descriptions and the two database names from the
        /// Options child. On any read failure it returns 0 with every string out set empty.
        /// </summary>
        public static int ReceiveGetScanInfoRespXml(XmlDocument pDocReceived, out string pDesc1, out string pDesc2, out string pJMSDBName, out string pExtDBName, out string pErrMsg)
        {
            string                  vErrMsg = "";

            try
            {
                XmlNode xmlMain         = pDocReceived.DocumentElement;
                string                  vStoreNo = "0";
                                
                XmlNode vResultNode     = xmlMain.SelectSingleNode("Result");
                vStoreNo                = vResultNode.SelectSingleNode("STORE_NO").InnerText;
                pDesc1                  = vResultNode.SelectSingleNode("DESC_1").InnerText;
                pDesc2                  = vResultNode.SelectSingleNode("DESC_2").InnerText;
                
                XmlNode vOptNode        = vResultNode.SelectSingleNode("Options");
                pJMSDBName              = vOptNode.SelectSingleNode("LANDAVEL_Database").InnerText;
                pExtDBName              = vOptNode.SelectSingleNode("External_Database").InnerText;

                int vStoreNum           = Convert.ToInt32(vStoreNo);
                // A zero or negative store number is still returned, but with an error message.
                // Callers must check pErrMsg as well as the result.
                if (vStoreNum <= 0)
                    vErrMsg = "Invalid Store No. or Scanner ID is Not Defined";

                pErrMsg = vErrMsg;
                
                return vStoreNum;
            }
            catch (Exception exErr)
            {
                pDesc1 = "";
                pDesc2 = "";
                pExtDBName = "";
                pJMSDBName = "";
                pErrMsg = exErr.Message;
                return 0;
            }
        }

        /// <summary>
        /// Returns the integer ACCESS value from the response, or -1 with a prefixed message when
        /// the node is missing or not numeric.
        /// </summary>
        public static int ReceiveStoreAccessXml(XmlDocument pDocReceived, out string sErrorMessage)
        {
            int             vAccess;

            sErrorMessage = "";
            try
            {
                XmlNode         xmlMain = pDocReceived.DocumentElement;

                XmlNode         vResultNode = xmlMain.SelectSingleNode("Result");
                vAccess = Convert.ToInt32(vResultNode.SelectSingleNode("ACCESS").InnerText);
            }
            catch (Exception exErr)
            {
                sErrorMessage = "Problem while reading store access: " + exErr.Message;
                vAccess = -1;
            }
            return vAccess;
        }

        /// <summary>
        /// Copies each response field into pProduct and returns CLI_NO. Fields are written in
        /// order, so if a later one fails, the earlier ones stay changed on pProduct while 0 and
        /// the exception message are returned.
        /// </summary>
        public static int ReceiveGetProductPriceXml(XmlDocument pDocReceived, ref BcProduct pProduct, out string pErrMsg)
        {
            string                      vErrMsg = "";
            try
            {
                XmlNode                 xmlMain = pDocReceived.DocumentElement;
                XmlNode                 vResultNode = xmlMain.SelectSingleNode("Result");

                pProduct.LineCode       = vResultNode.SelectSingleNode("LINE_CODE").InnerText;
                pProduct.ItemCode       = vResultNode.SelectSingleNode("ITEM_CODE").InnerText;
                pProduct.ProdDescr1     = vResultNode.SelectSingleNode("DESCR1").InnerText;
                pProduct.ProdDescr2     = vResultNode.SelectSingleNode("DESCR2").InnerText;
                pProduct.SellPrice        = Convert.ToDouble(vResultNode.SelectSingleNode("PRICE").InnerText);
                pProduct.UPC              = vResultNode.SelectSingleNode("UPC").InnerText;
                pProduct.UpcPkgScan       = vResultNode.SelectSingleNode("UPC_PKG_SCAN").InnerText;
                pProduct.PackUnit       = vResultNode.SelectSingleNode("UPC_PKG_UNIT").InnerText;
                pProduct.Pack_Descr1    = vResultNode.SelectSingleNode("PKG_DESCR1").InnerText;
                pProduct.Pack_Descr2     = vResultNode.SelectSingleNode("PKG_DESCR2").InnerText;
                pProduct.PackQty        = Convert.ToInt32(vResultNode.SelectSingleNode("UPC_PKG_QTY").InnerText);
                // KIT is true only for the integer 1; any other number gives false, and
                // non-numeric text throws.
                pProduct.IsKit          = Convert.ToInt32(vResultNode.SelectSingleNode("KIT").InnerText) == 1;
                pProduct.CliNo          = Convert.ToInt32(vResultNode.SelectSingleNode("CLI_NO").InnerText);
                pProduct.StoreNo        = Convert.ToInt32(vResultNode.SelectSingleNode("STORE_NO").InnerText);
                pProduct.qtyStock       = Convert.ToInt32(vResultNode.SelectSingleNode("QTY_STOCK").InnerText);
                pErrMsg = vErrMsg;

                return pProduct.CliNo;
            }
            catch (Exception exErr)
            {
                pErrMsg = exErr.Message;
                return 0;
            }
        }

        /// <summary>
        /// Login request carrying the user name in the Header and the password in Info. GUN_NO is
        /// fixed at 1 here, whereas the other builders take the scanner number from the caller.
        /// </summary>
        public static List<string> GetLoginXml(string pLogName, string pPassword)
        {
            List<string> pXmlTrx = new List<string>();

            pXmlTrx.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>");
            pXmlTrx.Add("<Transaction>");
            pXmlTrx.Add(" <Header>");
            pXmlTrx.Add("   <System>BC</System>");
            pXmlTrx.Add("   <Type>LOGIN</Type>");
            pXmlTrx.Add("   <GUN_NO>1</GUN_NO>");
            pXmlTrx.Add("   <StoredProc>UPC_GET_USERINFO</StoredProc>");
            pXmlTrx.Add("   <UserName>" + XmlText(pLogName) + "</UserName>");
            pXmlTrx.Add(" </Header>");

            pXmlTrx.Add(" <Info>");
            pXmlTrx.Add("   <Password>" + XmlText(pPassword) + "</Password>");
            pXmlTrx.Add(" </Info>");

            pXmlTrx.Add("</Transaction>");

            return pXmlTrx;
        }
        /// <summary>
        /// Request for scanner information, answered by the response that ReceiveGetScanInfoRespXml
        /// parses.
        /// </summary>
        public static List<string> GetScanInfoXml(string pScanNo, string pUserName)
        {
            List<string> pXmlTrx = new List<string>();

            pXmlTrx.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>");
            pXmlTrx.Add("<Transaction>");
            pXmlTrx.Add("  <Header>");
            pXmlTrx.Add("    <System>BC</System>");
            pXmlTrx.Add("    <Type>SCAN_INFO</Type>");
            pXmlTrx.Add("    <GUN_NO>" + XmlText(pScanNo) + "</GUN_NO>");
            pXmlTrx.Add("    <StoredProc>UPC_GET_SCANNERINFO</StoredProc>");
            pXmlTrx.Add("    <UserName>" + XmlText(pUserName) + "</UserName>");
            pXmlTrx.Add("  </Header>");
            pXmlTrx.Add("</Transaction>");

            return pXmlTrx;
        }

        /// <summary>
        /// Request for user access; numeric arguments are written with Convert.ToString and need no
        /// escaping.
        /// </summary>
        public static List<string> GetUserAccessXml(string pScanNo, string pUserName, int pObjSec, int pLng)
        {
            List<string> pXmlTrx = new List<string>();

            pXmlTrx.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>");
            pXmlTrx.Add("<Transaction>");
            pXmlTrx.Add(" <Header>");
            pXmlTrx.Add("    <System>BC</System>");
            pXmlTrx.Add("    <GUN_NO>" + XmlText(pScanNo) + "</GUN_NO>");
            pXmlTrx.Add("    <Type>USER_ACCESS</Type>");
            pXmlTrx.Add("    <StoredProc>UPC_USER_ACCESS</StoredProc>");
            pXmlTrx.Add("    <UserName>" + XmlText(pUserName) + "</UserName>");
            pXmlTrx.Add(" </Header>");
            pXmlTrx.Add("  <Info>");
            pXmlTrx.Add("    <LNG>" + Convert.ToString(pLng) + "</LNG>");
            pXmlTrx.Add("    <OBJ_SEC>" + Convert.ToString(pObjSec) + "</OBJ_SEC>");
            pXmlTrx.Add("  </Info>");
            pXmlTrx.Add("</Transaction>");

            return pXmlTrx;
        }

        /// <summary>
        /// Log entry with comments and a numeric severity. Unlike the other builders, its Header
        /// has no StoredProc element.
        /// </summary>
        public static List<string> GetLogGunInfoXml(string pGunNo, string pUserName, string pComments, int pSeverity)
        {
            List<string> pXmlTrx = new List<string>();

            pXmlTrx.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            pXmlTrx.Add("<Transaction>");
            pXmlTrx.Add("  <Header>");
            pXmlTrx.Add("    <System>BC</System>");
            pXmlTrx.Add("    <GUN_NO>" + XmlText(pGunNo) + "</GUN_NO>");
            pXmlTrx.Add("    <Type>LOG_GUN_INFO</Type>");
            pXmlTrx.Add("    <UserName>" + XmlText(pUserName) + "</UserName>");
            pXmlTrx.Add("  </Header>");
            pXmlTrx.Add("  <Info>");
            pXmlTrx.Add("    <Comments>" + XmlText(pComments) + "</Comments>");
            pXmlTrx.Add("    <Severity>" + pSeverity + "</Severity>");
            pXmlTrx.Add("  </Info>");
            pXmlTrx.Add("</Transaction>");

            return pXmlTrx;
        }

        /// <summary>
        /// Request for the store access value read by ReceiveStoreAccessXml, sent with the store
        /// number in Info.
        /// </summary>
        public static List<string> StoreAccess(int pStoreNo, string pScanNo, string pUserName)
        {
            List<string> pXmlTrx = new List<string>();

            pXmlTrx.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>");
            pXmlTrx.Add("<Transaction>");
            pXmlTrx.Add(" <Header>");
            pXmlTrx.Add("    <System>BC</System>");
            pXmlTrx.Add("    <GUN_NO>" + XmlText(pScanNo) + "</GUN_NO>");
            pXmlTrx.Add("    <Type>STORE_ACCESS</Type>");
            pXmlTrx.Add("    <StoredProc>UPC_STORE_ACCESS</StoredProc>");
            pXmlTrx.Add("    <UserName>" + XmlText(pUserName) + "</UserName>");
            pXmlTrx.Add(" </Header>");
            pXmlTrx.Add(" <Info>");
            pXmlTrx.Add("    <STORE_NO>" + Convert.ToString(pStoreNo) + "</STORE_NO>");
            pXmlTrx.Add(" </Info>");
            pXmlTrx.Add("</Transaction>");

            return pXmlTrx;
        }


        /// <summary>
        /// Price lookup for a scanned UPC in a store, answered by the response
        /// ReceiveGetProductPriceXml reads into a BcProduct.
        /// </summary>
        public static List<string> GetProductPrice(string pScanNo, string pUserName, string pUpc, int pStoreNo)
        {
            List<string>              pXmlTrx = new List<string>();

            pXmlTrx.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>");
            pXmlTrx.Add("<Transaction>");
            pXmlTrx.Add(" <Header>");
            pXmlTrx.Add("    <System>BC</System>");
            pXmlTrx.Add("    <GUN_NO>" + XmlText(pScanNo) + "</GUN_NO>");
            pXmlTrx.Add("    <Type>PRODUCT_PRICE</Type>");
            pXmlTrx.Add("    <StoredProc>UPC_GET_PRODUCT_PRICE</StoredProc>");
            pXmlTrx.Add("    <UserName>" + XmlText(pUserName) + "</UserName>");
            pXmlTrx.Add(" </Header>");
            pXmlTrx.Add(" <Info>");
            pXmlTrx.Add("    <UPC_SCAN>" + XmlText(pUpc) + "</UPC_SCAN>");
            pXmlTrx.Add("    <STORE_NO>" + pStoreNo.ToString() + "</STORE_NO>");
            pXmlTrx.Add(" </Info>");
            pXmlTrx.Add("</Transaction>");


            return pXmlTrx;
        }

        /// <summary>
        /// Parses day-first text with the invariant culture. Exactly 10 characters is read as
        /// dd/MM/yyyy; any other length must match dd/MM/yyyy HH:mm:ss. Empty text, null (whose
        /// Length throws), or a mismatch all return the current time instead of failing.
        /// </summary>
        public static DateTime FormatStrToDateTime(string pDateTime)
        {
            try
            {
                if (pDateTime != "")
                {
                    if (pDateTime.Length == 10)
                        return DateTime.ParseExact(pDateTime, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    else
                        return DateTime.ParseExact(pDateTime, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else
                    return DateTime.Now;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Escapes the five XML special characters so caller text cannot break the element it is
        /// placed in. Null gives an empty element.
        /// </summary>
        private static string XmlText(string pValue)
        {
            if (pValue == null)
                return string.Empty;
            // Ampersand must be replaced first: done last, the "&lt;" produced here would turn
            // into "&amp;lt;". Example: "a<b&c" becomes "a&lt;b&amp;c".
            return pValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                         .Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        private void ReplaceSpecialChars(List<string> pXml)
        {
            string              vNewVal = " ";
            int                 i, vPos;

            for (i = 0; i <= pXml.Count - 1; i++)
            {
                vPos = pXml[i].IndexOf("&");
                if (vPos > 0)
                    vNewVal = "&amp;";
                else
                {
                    vPos = pXml[i].IndexOf("<", 1); //Premier caractère à exclure
                    if (vPos > 0)
                        vNewVal = "<";
                }
                pXml[i] = pXml[i].Substring(0, vPos - 1) + vNewVal + pXml[i].Substring(vPos + 1);
            }
        }
    }
}
