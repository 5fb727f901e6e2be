<%@ Page Language="C#" Inherits="Welririx.Billing.RefundCredits" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<html>
<body>
<form id="form1" runat="server">
  <wx:GroupArea id="gaRefundInfo" runat="server" Caption="Refund Information">
    <wx:EditBox id="ebRefundedByEmpCode" runat="server" Caption="Refunded By" Binding="Refund.RefundedBy.EmployeeID" OnChange="OnChangeRefundBy"/>
    <wx:EditBox id="ebRefundedByEmpName" runat="server" Caption="Employee Name" ReadOnly="true"/>
    <wx:EditBox id="ebRefundReason" runat="server" Caption="Reason" Binding="Refund.Reason.Code" OnChange="OnReasonChange" OnPopup="OnClickReasonPopup"/>
    <wx:EditBox id="ebReasonDesc" runat="server" Caption="Reason Description" ReadOnly="true"/>
    <wx:EditBox id="ebRefundPriority" runat="server" Caption="Priority" Binding="Refund.Priority.Code" OnChange="OnPriorityChange" OnPopup="OnClickPriorityPopup"/>
    <wx:EditBox id="ebPriorityDesc" runat="server" Caption="Priority Description" ReadOnly="true"/>
    <wx:HTMLComments id="hcRefundComments" runat="server" Caption="Comments" Binding="Refund.Comments.Text"/>
  </wx:GroupArea>
  <wx:NavigationBar id="nbWizard" runat="server">
    <wx:Button id="btnPrevious" runat="server" Text="Previous" OnClick="OnClickPrevious"/>
    <wx:Button id="btnNext" runat="server" Text="Next" OnClick="OnClickNext"/>
  </wx:NavigationBar>
</form>
</body>
</html>
