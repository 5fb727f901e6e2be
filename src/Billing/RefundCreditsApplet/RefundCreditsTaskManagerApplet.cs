/*
 * Lets a user set up a scheduled refund credits run and turns those settings into a task condition
 * for the calendar-based task. One RefundCreditsRunTaskCondition is kept in applet state under a
 * single key. The TaskConfig setter fills that condition from XML, and the getter turns it back
 * into XML. InitialLoad copies the condition into the IRefundCreditsRun component and the
 * credit-exceeding edit box. OnValidate checks the component's codes in a fixed order and, if all
 * are valid, copies the component and edit box values back into the condition, which GetCondition
 * then hands to the scheduler. The edit box is shown and required only for the ReExtract run type.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.Core.BatchProcessing;
using Welririx.UI.Web.Controls;
using Welririx.UI;
using System.Web.UI;

namespace Welririx.Billing {
    /// <summary>
    /// Summary description for RefundCreditsTaskManagerApplet.
    /// </summary>
    public class RefundCreditsTaskManagerApplet : Welririx.UI.Web.ContainedVisualApplet, Welririx.Core.BatchProcessing.ICalendarBasedTaskApplet {

        #region Constants, Variables and Properties

        /// <summary>
        /// Monikers passed to NewComponent: the first creates the run component, and the rest
        /// create lookup components whose LoadByKey confirms that a code exists.
        /// </summary>
        private const string m_REFUNDCREDITSRUNMoniker = "Welririx.Billing.RefundCreditsRun";
        private const string m_ACCOUNTGROUPMoniker = "Welririx.Billing.AccountGroup";
        private const string m_SUBGROUPMoniker = "Welririx.Billing.SubGroup";
        private const string m_BILLINGCYCLEMoniker = "Welririx.Billing.Cycle";
        private const string m_ACCOUNTAREAMoniker = "Welririx.Billing.Area";
        private const string m_ACCOUNTCLASSMoniker = "Welririx.Billing.Class";
        /// <summary>
        /// Control file name, used both in PageUrl and as the value of TaskConfigPageName.
        /// </summary>
        private const string m_REFUNDCREDITSRUNTASKMANAGERAscx = "RefundCreditsTaskManager.ascx";
        /// <summary>
        /// State key for the task condition; every read, save and clear of the condition in this
        /// class goes through this key.
        /// </summary>
        private const string m_SVREFUNDCREDITSRUNTASKCONDITION = "RefundCreditsRunTaskCondition";
        /// <summary>
        /// ID of the run component in CompList. Every method that needs the component looks it up
        /// by this ID, and most of them report a NULLComponent error when it is absent.
        /// </summary>
        private const string m_REFUNDCREDITSRUN = "RefundCreditsRun";

        /// <summary>
        /// Joins PagePath and the control file name with a single slash, whereas TaskConfigPageName
        /// returns the file name alone.
        /// </summary>
        protected override string PageUrl {
            get {
                return this.PagePath + "/" +  m_REFUNDCREDITSRUNTASKMANAGERAscx;
            }
        }

        //we need to know whether this task is defaulting the control values or reading it.
        private RefundCreditsRunTaskCondition m_RefundCreditsRunTaskCondition;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the task condition as serialized XML.
        /// </summary>
        public string TaskConfig {
            // Reads the condition back from state, which also replaces the field, before
            // serializing. If nothing is stored, the lookup sets the field to null, nothing is
            // written, and the getter returns an empty string instead of XML.
            get {
                XmlSerializer conditionSerializer = new XmlSerializer(typeof(RefundCreditsRunTaskCondition));
                StringBuilder configString = new StringBuilder();
                StringWriter textWriter = new StringWriter(configString);

                Result result = Result.Success;
                result = this.GetRefundCreditsRunStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, out m_RefundCreditsRunTaskCondition);

                if (result.IsSuccess && m_RefundCreditsRunTaskCondition != null) {
                    conditionSerializer.Serialize(textWriter, m_RefundCreditsRunTaskCondition);
                }

                return configString.ToString();
            }

            // An empty string skips deserialization, so whatever the field already holds (possibly
            // null) is saved to state unchanged. A non-empty string must be XML for
            // RefundCreditsRunTaskCondition and replaces the field. A null value would throw at
            // the Length check.
            set {
                XmlSerializer conditionSerializer = new XmlSerializer(typeof(RefundCreditsRunTaskCondition));
                StringReader stringReader = null;

                if (value.Length > 0) {
                    stringReader = new StringReader(value);
                    m_RefundCreditsRunTaskCondition = (RefundCreditsRunTaskCondition)conditionSerializer.Deserialize(stringReader);
                }

                this.SaveStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, m_RefundCreditsRunTaskCondition);
            }
        }

        public string TaskConfigPageName {
            get {
                return m_REFUNDCREDITSRUNTASKMANAGERAscx;
            }
        }
        #endregion

        #region Applet Methods

        /// <summary>
        /// create new IRefundCreditsRun object named "RefundCreditsRun" and add to comp list
        /// </summary>
        protected override Result SetDefaultValues() {
            // Results are added together, so a failure in the base defaults is kept and stops the
            // component from being created.
            Result result = Result.Success;

            // call the base first to set the default event
            result = result + base.SetDefaultValues();

            if (result.IsSuccess) {
                // If the moniker does not produce an IRefundCreditsRun, nothing is added and the
                // result stays successful. Later lookups by m_REFUNDCREDITSRUN then take their
                // null-component branch.
                IRefundCreditsRun refundCreditsRun = this.NewComponent(m_REFUNDCREDITSRUNMoniker, this.CurrentUser) as IRefundCreditsRun;

                if (refundCreditsRun != null) {
                    this.CompList.Add(refundCreditsRun, m_REFUNDCREDITSRUN);
                }
            }

            return result;
        }

        /// <summary>
        /// overriden method to clear additional State Values
        /// </summary>
        protected override void CleanUpStateSettings() {
            // Clearing the condition key after the base clean-up means a later TaskConfig get
            // returns an empty string, and GetControlValues fails with a not-found error until a
            // condition is saved again.
            base.CleanUpStateSettings();

            ClearStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION);
        }

        /// <summary>
        /// InitView override, take into account taskKey and runImmediately flag
        /// </summary>
        /// <param name="p_Key"></param>
        /// <param name="p_Id"></param>
        /// <param name="p_sConfig"></param>
        /// <returns></returns>
        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig) {
            // Forwards with a task key of 1 when the caller supplies none.
            return InitViewEx(p_Key, p_Id, p_sConfig, 1);
        }

        /// <summary>
        /// InitView override, take into account the taskKey and runImmediately flag
        /// </summary>
        /// <param name="p_Key">Not used</param>
        /// <param name="p_Id">Not used</param>
        /// <param name="p_sConfig">Serial string</param>
        /// <param name="taskKey">Task Key for the calendar based task</param>
        /// <returns>Result</returns>
        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int taskKey) {
            // Forwards to the five-argument overload with a null final argument.
            return InitViewEx(p_Key, p_Id, p_sConfig, taskKey, null);
        }

        /// <summary>
        /// Only fills the controls when a condition is already held in the field, for example after
        /// the TaskConfig setter has deserialized one. Otherwise the defaults from SetDefaultValues
        /// are left in place.
        /// </summary>
        protected  override Result InitialLoad() {
            Result result = Result.Success;

            if (this.m_RefundCreditsRunTaskCondition != null) {
                result += this.SetControlValues();
            }
            return result;
        }

        /// <summary>
        /// check fields for own validations, validate via component, then load the task condition from the user interface
        /// </summary>
        /// <returns></returns>
        public override Result OnValidate() {
            // The codes are checked before anything is copied: if any code is invalid, the
            // condition in state is left as it was and the result carries the application error
            // from ShowErrorMessage.
            Result result = Result.Success;
            bool isValid = NullDefault.BoolDefault;

            IRefundCreditsRun refundCreditsRun = this.CompList.GetByID(m_REFUNDCREDITSRUN) as IRefundCreditsRun;

            if (refundCreditsRun != null) {
                result += this.ValidateRefundCreditsRun(refundCreditsRun, out isValid);

                if (result.IsSuccess) {
                    if (isValid) {
                        result += this.GetControlValues(refundCreditsRun);
                    }
                }
            }
            else {
                result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null Component Refund Credits Run in OnValidate().");
            }

            return result;
        }

        /// <summary>
        /// Build the refund credits run task condition so the calendar based task runs as scheduled
        /// </summary>
        /// <param name="scheduleKey">Not used </param>
        /// <param name="condition">TaskCondition</param>
        /// <returns></returns>
        public Result GetCondition(int scheduleKey, out object condition) {
            // Copies the current control values into state, then reads the condition back so the
            // object returned is the one just saved. If the run component is missing, the method
            // returns success with a null condition.
            Result result = Result.Success;
            condition = null;

            IRefundCreditsRun refundCreditsRun = this.CompList.GetByID(m_REFUNDCREDITSRUN) as IRefundCreditsRun;

            if (refundCreditsRun != null) {
                // Plain assignment here, so this call's result starts the chain and the initial
                // Success value is discarded.
                result = this.GetControlValues(refundCreditsRun);

                result += this.GetRefundCreditsRunStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, 
                                               out m_RefundCreditsRunTaskCondition);
                if (result.IsSuccess) {
                    condition = m_RefundCreditsRunTaskCondition;
                }
            }

            return result;
        }
        #endregion

        #region Validation and Ajax event methods
   
        /// <summary>
        /// show or hide the credit exceeding field depending on the run type
        /// </summary>
        /// <returns></returns>
        public Result OnClickRunType() {
            // For ReExtract, Visible is set before Required; otherwise Required is cleared before
            // Visible. As a result, no point in the queued command sequence leaves the box hidden
            // while still required.
            Result result = Result.Success;

            IRefundCreditsRun refundCreditsRun = this.CompList.GetByID(m_REFUNDCREDITSRUN) as IRefundCreditsRun;

            if (refundCreditsRun != null) {

                if (refundCreditsRun.RefundCreditsRunType == RefundCreditsRunType.ReExtract) {
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CREDITEXCEEDINGEditBox), "Visible", true));
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CREDITEXCEEDINGEditBox), "Required", true));
                }
                else {
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CREDITEXCEEDINGEditBox), "Required", false));
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CREDITEXCEEDINGEditBox), "Visible", false));
                }
            }
            else {
                result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null component Refudn Credits Run in OnClickRunType().");
            }                  

            return result;
        }
        #endregion

        #region Background methods

        /// <summary>
        /// build the RefundCreditsRunTaskCondition
        /// </summary>
        /// <param name="p_objRefundCreditsRun">The associated domain object being extracted</param>
        /// <returns>Result</returns>
        private Result GetControlValues(IRefundCreditsRun p_objRefundCreditsRun) {
            // Needs a condition already in state. If the lookup fails, the error is returned and
            // neither the condition nor the state changes.
            Result result = Result.Success;

            result += this.GetRefundCreditsRunStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, out m_RefundCreditsRunTaskCondition);

            // A successful lookup guarantees the field is non-null, because
            // GetRefundCreditsRunStateValue reports an error whenever the stored value is missing.
            if (result.IsSuccess) {
                m_RefundCreditsRunTaskCondition.RefundCreditRunType = Converter.CastToInt(p_objRefundCreditsRun.RefundCreditsRunType);

                // The edit box text is read only for ReExtract. For any other run type,
                // CreditExceeding is reset to DoubleDefault whatever the box contains.
                if (p_objRefundCreditsRun.RefundCreditsRunType == RefundCreditsRunType.ReExtract) {
                    m_RefundCreditsRunTaskCondition.CreditExceeding = Converter.CastToDouble(this.GetControlValueContaining(GetDecoratedName(m_CREDITEXCEEDINGEditBox)));
                }
                else {
                    m_RefundCreditsRunTaskCondition.CreditExceeding = NullDefault.DoubleDefault;
                }
                
                // Each code is read through a sub-object of the component (group, subgroup, cycle,
                // area, class), so those sub-objects must exist on the component.
                m_RefundCreditsRunTaskCondition.Group = p_objRefundCreditsRun.AccountGroup.Code;
                m_RefundCreditsRunTaskCondition.SubGroup = p_objRefundCreditsRun.AccountSubGroup.Code;
                m_RefundCreditsRunTaskCondition.BillingCycle = p_objRefundCreditsRun.BillingCycle.Code;
                m_RefundCreditsRunTaskCondition.AccountArea = p_objRefundCreditsRun.AccountsArea.Code;
                m_RefundCreditsRunTaskCondition.AccountClass = p_objRefundCreditsRun.AccountClass.Code;

                // Saving puts the updated condition back under the same key, so a following
                // GetCondition or TaskConfig get sees these values.
                this.SaveStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, m_RefundCreditsRunTaskCondition);
            }

            return result;
        }

        /// <summary>
        /// sets the value of the control to the associated taskCondition.
        /// </summary>
        /// <returns></returns>
        private Result SetControlValues() {
            // Works in the opposite direction to GetControlValues: it copies the condition held in
            // state into the component and the edit box. It does nothing, and still returns
            // success, when the component is missing.
            Result result = Result.Success;

            IRefundCreditsRun refundCreditsRun = this.CompList.GetByID(m_REFUNDCREDITSRUN) as IRefundCreditsRun;

            if (refundCreditsRun != null) {
                result += this.GetRefundCreditsRunStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, out m_RefundCreditsRunTaskCondition);
                
                if (result.IsSuccess) {
                    // A stored run type of zero or less leaves the component's current run type,
                    // so a reset condition does not override the default.
                    if (m_RefundCreditsRunTaskCondition.RefundCreditRunType > 0) {
                        refundCreditsRun.RefundCreditsRunType = (RefundCreditsRunType)m_RefundCreditsRunTaskCondition.RefundCreditRunType;
                    }

                    // The flag is computed after the possible override, so visibility follows the
                    // run type the component ends up with.
                    bool editCreditExceedingBool = refundCreditsRun.RefundCreditsRunType == RefundCreditsRunType.ReExtract;

                    // The box is filled from the condition even when it is about to be hidden; a
                    // non-ReExtract condition holds DoubleDefault here.
                    result += this.SetControlValueContaining(m_CREDITEXCEEDINGEditBox, Converter.CastToString(m_RefundCreditsRunTaskCondition.CreditExceeding));
                    refundCreditsRun.AccountGroup.Code = m_RefundCreditsRunTaskCondition.Group;
                    refundCreditsRun.AccountSubGroup.Code = m_RefundCreditsRunTaskCondition.SubGroup;
                    refundCreditsRun.BillingCycle.Code = m_RefundCreditsRunTaskCondition.BillingCycle;
                    refundCreditsRun.AccountsArea.Code = m_RefundCreditsRunTaskCondition.AccountArea;
                    refundCreditsRun.AccountClass.Code = m_RefundCreditsRunTaskCondition.AccountClass;

                    // Unlike OnClickRunType, both attributes take the same flag and Required is
                    // always sent first.
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CREDITEXCEEDINGEditBox), "Required", editCreditExceedingBool));
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CREDITEXCEEDINGEditBox), "Visible", editCreditExceedingBool));
                }
            }

            return result;
        }

        /// <summary>
        /// Get the IState value property from the Applet State value.
        /// </summary>
        /// <param name="p_sValueType">Value type to search for in the StateValues</param>
        /// <param name="p_objStateValue">Output: The input stream for the IState value object</param>
        /// <returns>Result</returns>
        private Result GetRefundCreditsRunStateValue(string p_sValueType,
                                          out RefundCreditsRunTaskCondition p_objStateValue) {
            // The out value is always assigned: it holds the stored condition, or null together
            // with an error result when nothing is stored. A stored object of another type would
            // throw InvalidCastException at the cast.
            Result result = Result.Success;
            RefundCreditsRunTaskCondition refundCreditsRunTaskCondition = null;

            object objState = this.GetStateValue(p_sValueType);

            if (objState != null) {
                refundCreditsRunTaskCondition = (RefundCreditsRunTaskCondition)objState;
            }
            else {
                result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "StateValue NOT FOUND in GetDirectDebitRunStateValue.");
            }

            p_objStateValue = refundCreditsRunTaskCondition;
            
            return result;
        }

        /// <summary>
        /// sets the refund credits run task condition
        /// </summary>
        /// <returns></returns>
        private Result SetRefundCreditsRunTaskCondition() {
            // Resets every field of the held condition to its NullDefault value, sets
            // RefundCreditRunKey to 1 and saves the result to state. When the field is null, only
            // an error is returned and nothing is saved.
            Result result = Result.Success;

            if (m_RefundCreditsRunTaskCondition != null) { 
                m_RefundCreditsRunTaskCondition.RefundCreditRunKey = 1;
                m_RefundCreditsRunTaskCondition.AccountArea = NullDefault.StringDefault;
                m_RefundCreditsRunTaskCondition.SubGroup = NullDefault.StringDefault;
                m_RefundCreditsRunTaskCondition.BillingCycle = NullDefault.StringDefault;
                m_RefundCreditsRunTaskCondition.CreditExceeding = NullDefault.DoubleDefault;
                m_RefundCreditsRunTaskCondition.IsProcessing = NullDefault.BoolDefault;
                m_RefundCreditsRunTaskCondition.RefundCreditRunType = NullDefault.IntDefault;
                m_RefundCreditsRunTaskCondition.AccountClass = NullDefault.StringDefault;
                m_RefundCreditsRunTaskCondition.Group = NullDefault.StringDefault;
                m_RefundCreditsRunTaskCondition.IsProcessing = NullDefault.BoolDefault;

                SaveStateValue(m_SVREFUNDCREDITSRUNTASKCONDITION, m_RefundCreditsRunTaskCondition);
            }
            else {
                result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "RefundCreditsRunTaskCondition is NULL in SetRefundCreditsRunTaskCondition().");
            }

            return result;
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// Validation Routine for Refund Credits Run
        /// </summary>
        /// <param name="refundCredits">IRefundCreditsRun</param>
        /// <param name="isValid">bool</param>
        /// <returns></returns>
        private Result ValidateRefundCreditsRun(IRefundCreditsRun refundCredits, out bool isValid) {
            // The checks run in a fixed order: group, subgroup, billing cycle, area, then class.
            // Each runs only if the previous one succeeded and reported valid. For example, with a
            // known group and subgroup but an unknown billing cycle, area and class are never
            // looked up and isValid ends false.
            Result result = Result.Success;
            isValid = NullDefault.BoolDefault;
          
            result += ValidateGroup(refundCredits.AccountGroup.Code, out isValid);

            if (result.IsSuccess) {
                if (isValid) {
                    result += ValidateSubGroup(refundCredits.AccountSubGroup.Code, out isValid);
                    
                    if (result.IsSuccess) {
                        if (isValid) {
                            result += ValidateBillingCycle(refundCredits.BillingCycle.Code, out isValid);
                        
                            if (result.IsSuccess) {
                                if (isValid) {                          
                                    result += ValidateAccountArea(refundCredits.AccountsArea.Code, out isValid);
                         
                                    if (result.IsSuccess) {
                                        if (isValid) {
                                            result += ValidateAccountClass(refundCredits.AccountClass.Code, out isValid);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// validation routine for Account Group
        /// </summary>
        /// <param name="p_sAccountGroupCode">string</param>
        /// <param name="p_bIsValid"></param>
        /// <returns></returns>
        private Result ValidateGroup(string p_sAccountGroupCode, out bool p_bIsValid) {
            // An empty code, equal to StringDefault, counts as valid without a lookup. Otherwise
            // the code is loaded by key; here validity depends only on IsNoDataFound, whereas the
            // checks below also require IsSuccess.
            Result result = Result.Success;
            p_bIsValid = NullDefault.BoolDefault;

            if (p_sAccountGroupCode != NullDefault.StringDefault) {
                IAccountGroup accountGroup = this.NewComponent(m_ACCOUNTGROUPMoniker, this.CurrentUser) as IAccountGroup;

                if (accountGroup != null) {
                    accountGroup.Code = p_sAccountGroupCode;
                    result += accountGroup.LoadByKey();

                    if (!result.IsNoDataFound) {
                        p_bIsValid = true;
                    }
                    else {
                        result += ShowErrorMessage(iInvalidGroup, "InvalidGroup");
                    }
                }
                else {
                    result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null component AccountGroup in ValidateCycleGroup().");
                }
            }
            else {
                p_bIsValid = true;
            }

            return result;
        }

        /// <summary>
        /// validation routine for sub group
        /// </summary>
        /// <param name="p_sSubGroupCode"></param>
        /// <param name="p_bIsValid"></param>
        /// <returns></returns>
        private Result ValidateSubGroup(string p_sSubGroupCode, out bool p_bIsValid) {
            // A non-empty subgroup is valid only when LoadByKey succeeds and finds data. A failing
            // load leaves it invalid with no extra message, because only the no-data case calls
            // ShowErrorMessage.
            Result result = Result.Success;
            p_bIsValid = NullDefault.BoolDefault;

            if (p_sSubGroupCode != NullDefault.StringDefault) {
                ISubGroup subGroup = this.NewComponent(m_SUBGROUPMoniker, this.CurrentUser) as ISubGroup;

                if (subGroup != null) {
                    subGroup.Code = p_sSubGroupCode;
                    result += subGroup.LoadByKey();

                    if (result.IsSuccess) {
                        if (!result.IsNoDataFound) {
                            p_bIsValid = true;
                        }
                        else {
                            result += ShowErrorMessage(iInvalidSubgroup, "InvalidSubGroup");
                        }
                    }
                }
                else {
                    result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null component SubGroup in ValidateSubGroup().");
                }
            }
            else {
                p_bIsValid = true;
            }

            return result;
        }

        /// <summary>
        /// validation routine for billing cycle
        /// </summary>
        /// <param name="p_sBillingCycle"></param>
        /// <param name="p_bIsValid"></param>
        /// <returns></returns>
        private Result ValidateBillingCycle(string p_sBillingCycle, out bool p_bIsValid) {
            // Follows the same pattern as the subgroup check: an empty code is valid, and
            // otherwise a successful load that finds data is required. Error code 300 is raised
            // when no data is found.
            Result result = Result.Success;
            p_bIsValid = NullDefault.BoolDefault;

            if (p_sBillingCycle != NullDefault.StringDefault) {
                ICycle cycle = this.NewComponent(m_BILLINGCYCLEMoniker, this.CurrentUser) as ICycle;

                if (cycle != null) {
                    cycle.Code = p_sBillingCycle;
                    result += cycle.LoadByKey();

                    if (result.IsSuccess) {
                        if (!result.IsNoDataFound) {
                            p_bIsValid = true;
                        }
                        else {
                            result += ShowErrorMessage(iInvalidBillingCycle, "InvalidBillingCycle");
                        }
                    }
                }
                else {
                    result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null Component Billing Cycle in ValidateBillingCycle()");
                }
            }
            else {
                p_bIsValid = true;
            }

            return result;
        }

        /// <summary>
        /// validation routine for account area
        /// </summary>
        /// <param name="newArea"></param>
        /// <param name="isValid"></param>
        /// <returns></returns>
        private Result ValidateAccountArea(string newArea, out bool isValid) {
            // The area component is created through the generic NewComponent<IArea> rather than a
            // moniker. Otherwise the rules match the other checks, with error code 400 when no
            // data is found.
            Result result = Result.Success;
            isValid = NullDefault.BoolDefault;

            if (newArea != NullDefault.StringDefault) {   //if the field is NOT empty
                IArea area = this.NewComponent<IArea>(this.CurrentUser);
                area.Code = newArea;
                result += area.LoadByKey();

                if (result.IsSuccess) {
                    if (!result.IsNoDataFound) {
                        isValid = true;
                    }
                    else {
                        result += ShowErrorMessage(iInvalidAccountArea, "InvalidAccountArea");
                    }
                }
            }
            else {
                isValid = true;               
            }

            return result;
        }

        /// <summary>
        /// validation routine for account class
        /// </summary>
        /// <param name="p_sAccountClass"></param>
        /// <param name="p_bIsValid"></param>
        /// <returns></returns>
        private Result ValidateAccountClass(string p_sAccountClass, out bool p_bIsValid) {
            // The class component is created before the empty-code test, so it is created even
            // when the code is empty and then not used.
            Result result = Result.Success;
            p_bIsValid = NullDefault.BoolDefault;

            IClass accountClass = this.NewComponent(m_ACCOUNTCLASSMoniker, this.CurrentUser) as IClass;

            if (p_sAccountClass != NullDefault.StringDefault) {
                if (accountClass != null) {
                    accountClass.Code = p_sAccountClass;
                    result += accountClass.LoadByKey();

                    if (result.IsSuccess) {
                        if (!result.IsNoDataFound) {
                            p_bIsValid = true;
                        }
                        else {
                            result += ShowErrorMessage(iInvalidAccountClass, "InvalidAccountClass");
                        }
                    }
                }
                else {
                    result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null Component Account Class in ValidateAccountClass().");
                }
            }
            else {
                p_bIsValid = true;
            }

            return result;
        }

        /// <summary>
        /// Show the error result message
        /// </summary>
        /// <param name="p_iErrorCode"></param>
        /// <param name="p_sMessageId"></param>
        /// <returns></returns>
        private Result ShowErrorMessage(int p_iErrorCode, string p_sMessageId) {
            // p_sMessageId is both the lookup key and, by ref, the place where the localized text
            // is returned. If ServerApplication.Strings is null, the raw ID itself becomes the
            // message. If the lookup fails, only that failure is returned and no application error
            // is added.
            Result result = Result.Success;

            if (ServerApplication.Strings != null) {
                result += ServerApplication.Strings.LoadLocalString(ref p_sMessageId, this, p_sMessageId);
            }

            if (result.IsSuccess) {
                result += new Result(p_iErrorCode, ResultSeverity.Application, p_sMessageId);
            }

            return result;
        }

        /// <summary>
        /// error codes for validation
        /// </summary>
        const int iInvalidGroup = 100;
        /// <summary>
        /// One error code per validated field, passed to ShowErrorMessage and attached to the
        /// application-severity result.
        /// </summary>
        const int iInvalidSubgroup = 200;
        const int iInvalidBillingCycle = 300;
        const int iInvalidAccountArea = 400;
        const int iInvalidAccountClass = 500;
        /// <summary>
        /// Page commands and GetControlValueContaining use the decorated form from
        /// GetDecoratedName, while SetControlValueContaining receives this name as is.
        /// </summary>
        private const string m_CREDITEXCEEDINGEditBox = "ebCreditExceeding";

        #endregion

        #region Private Struct

        /// <summary>
        /// Holds a single code, 0, used for every error this applet raises itself, including
        /// missing components and missing state. Those errors can therefore be told apart only by
        /// their message text.
        /// </summary>
        private struct AppletResultCodes {
            public const long NULLComponent = 0;            
        }

        #endregion

    }
}
