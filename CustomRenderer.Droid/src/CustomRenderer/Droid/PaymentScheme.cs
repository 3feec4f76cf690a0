namespace CustomRenderer.Droid
{
    /// <summary>
    /// Schemes of the Korean card and bank payment apps, and their store ids.
    /// </summary>
    public static class PaymentScheme
    {
        public const string ISP = "ispmobile";
        public const string PACKAGE_ISP = "kvp.jjy.MispAndroid320";
        public const string BANKPAY = "kftc-bankpay";
        public const string PACKAGE_BANKPAY = "com.kftc.bankpay.android";
    }
}
