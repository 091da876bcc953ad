namespace TellsheetWin
{
    public partial class ExcelBridge
    {
    }
}
