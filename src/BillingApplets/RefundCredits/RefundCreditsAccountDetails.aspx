<%@ Page Language="C#" Inherits="Welririx.Billing.RefundCreditsAccountDetails" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<html>
<body>
<form id="form1" runat="server">
  <wx:GroupArea id="gaMain" runat="server" Caption="Refund Details">
    <wx:GroupArea id="gaRefundEscrow" runat="server"/>
    <wx:GroupArea id="gaRefundCreditsAccounts1" runat="server"/>
    <wx:GroupArea id="gaRefundCreditsAccounts2" runat="server"/>
    <wx:GroupArea id="gaRefundCreditsAccounts3" runat="server"/>
    <wx:GroupArea id="gaRefundCreditsAccounts4" runat="server"/>
    <wx:GroupArea id="gaRefundCreditsAccounts5" runat="server"/>
    <wx:GroupArea id="gaRefundCreditsAccounts6" runat="server"/>
  </wx:GroupArea>
  <wx:NavigationBar id="nbWizard" runat="server">
    <wx:Button id="btnPrevious" runat="server" Text="Previous" OnClick="OnClickPrevious"/>
    <wx:Button id="btnDone" runat="server" Text="Save" OnClick="OnClickFinalSave"/>
  </wx:NavigationBar>
</form>
</body>
</html>
