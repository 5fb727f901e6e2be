<%@ Page Language="C#" Inherits="Welririx.Billing.RefundCreditsAccount" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<html>
<body>
<form id="form1" runat="server">
  <wx:GroupArea id="gaRefundCredits" runat="server" Caption="Refund Credits">
    <wx:EditBox id="ebAccountNumber" runat="server" Caption="Account Number" Binding="Refund.Account.Number" ReadOnly="true"/>
    <wx:Tree id="treeRefundCreditAccount" runat="server" Caption="Credits to Refund"/>
  </wx:GroupArea>
  <wx:NavigationBar id="nbWizard" runat="server">
    <wx:Button id="btnPrevious" runat="server" Text="Previous" OnClick="OnClickPrevious"/>
    <wx:Button id="btnNext" runat="server" Text="Next" OnClick="OnClickNext"/>
  </wx:NavigationBar>
</form>
</body>
</html>
