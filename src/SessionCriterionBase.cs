/*
 * Gives session-driven criteria a shared lifecycle. A subclass supplies a session key and a
 * session-start handler; this base attaches that handler to the visitor group StartSession event
 * when the criterion is subscribed and detaches it on unsubscribe. A subclass therefore writes
 * only the handler and its IsMatch.
 */
using EPiServer.Personalization.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>The Criterion Base for sesison criterion based on VisitorGroupsCriteriaBase project</summary>
    /// <typeparam name="T">Criterion</typeparam>
    public abstract class SessionCriterionBase<T> : CriterionBase<T>
        where T : class, ICriterionModel, new()
    {
        /// <summary>Gets the session key</summary>
        public abstract string SessionKey { get; }

        /// <summary>Handles a session start event</summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">VisitorGroup criterion event Args</param>
        public abstract void Handle_StartSession(object sender, CriterionEventArgs e);

        /// <summary>Subscribes for criterion events</summary>
        /// <param name="criterionEvents">Criterion events</param>
        public override void Subscribe(ICriterionEvents criterionEvents)
        {
            criterionEvents.StartSession += Handle_StartSession;
        }

        /// <summary>Unsubscribes from criterion events</summary>
        /// <param name="criterionEvents">Criterion events</param>
        public override void Unsubscribe(ICriterionEvents criterionEvents)
        {
            // Removing the same method group works because delegates built from the same instance
            // and method compare equal.
            criterionEvents.StartSession -= Handle_StartSession;
        }
    }
}
