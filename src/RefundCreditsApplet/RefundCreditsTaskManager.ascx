<%@ Control Language="C#" Inherits="Welririx.Billing.RefundCreditsTaskManager" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<wx:GroupArea id="gaBillRun" runat="server" Caption="Refund Credits Run">
  <wx:DropDownBox id="ddRunType" runat="server" Caption="Run Type" Binding="RefundCreditsRun.RefundCreditsRunType" Items="Extract,ReExtract" OnChange="OnClickRunType"/>
  <wx:EditBox id="ebCreditExceeding" runat="server" Caption="Credit Exceeding"/>
  <wx:EditBox id="ebGroup" runat="server" Caption="Account Group" Binding="RefundCreditsRun.AccountGroup.Code"/>
  <wx:EditBox id="ebSubGroup" runat="server" Caption="Sub-Group" Binding="RefundCreditsRun.AccountSubGroup.Code"/>
  <wx:EditBox id="ebBillingCycle" runat="server" Caption="Billing Cycle" Binding="RefundCreditsRun.BillingCycle.Code"/>
  <wx:EditBox id="ebAccountArea" runat="server" Caption="Account Area" Binding="RefundCreditsRun.AccountsArea.Code"/>
  <wx:EditBox id="ebAccountClass" runat="server" Caption="Account Class" Binding="RefundCreditsRun.AccountClass.Code"/>
</wx:GroupArea>
