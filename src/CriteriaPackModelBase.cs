/*
 * Shared base for the pack's criterion models, giving each one the copy behaviour used when an
 * editor duplicates a criterion.
 */
using EPiServer.Personalization.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Base class for criteria pack models.
    /// </summary>
    public class CriteriaPackModelBase : CriterionModelBase
    {
        /// <summary>
        /// If a criterion has a model, this model will be cloned when the UI is displayed and user created a duplicated criterion.
        /// </summary>
        public override ICriterionModel Copy()
        {
            return ShallowCopy();
        }
    }
}
