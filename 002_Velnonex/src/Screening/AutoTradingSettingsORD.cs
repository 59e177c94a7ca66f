/*
 * Declares the reportable schema of auto-trading settings as OriginReportableObject subclasses
 * whose fields are ORText values. A strategy combines its own text fields with three collections
 * of AutoTradingCondition, for entry, exit and losscut.
 */
using Brarevan.ORT;

namespace Velnonex.Screening {
	public class AutoTradingCondition : OriginReportableObject {
		public ORText type, label, condition, sashine, editorCondition, editorSashine;
		void AvoidWarning() {
			type = default(ORText);
			}
		}

	public class AutoTradingAdditionalColumn : OriginReportableObject {
		public ORText label, expression, format;
		void AvoidWarning() {
			label =  expression = format = default(ORText);
			}
		}
	
	public class SignalSelectorSchema : OriginReportableObject {
		public ORText sortExpression, order, limitCount, maxCashAllocation, minCashAllocation;
		void AvoidWarning() {
			sortExpression = order = limitCount = maxCashAllocation = minCashAllocation = default(ORText);
			}
		}
	public class AutoTradingStrategy : OriginReportableObject {

		public ORText  name, longshort, parameterDescription,
			maxDayCount, maxDayCountAction, misconfigTradeRule, exitAndLosscutConflict, tomorrowOpenClosing;

		public ORCollectionMember<AutoTradingCondition> entry, exit, losscut;

		/// <summary>
		/// All three collections are created here, so a new strategy starts with empty entry, exit
		/// and losscut lists rather than null ones.
		/// </summary>
		public AutoTradingStrategy() {
			entry = new ORCollectionMember<AutoTradingCondition>();
			exit = new ORCollectionMember<AutoTradingCondition>();
			losscut = new ORCollectionMember<AutoTradingCondition>();
			}
		}
}
