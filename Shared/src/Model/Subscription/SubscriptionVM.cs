/*
 * Declares an internal class whose parameterless constructor is empty.
 */
using NLog;

namespace Shared.Model.Subscription
{
    class SubscriptionVM
    {
        public SubscriptionVM() { 
            
        }
    }
}
