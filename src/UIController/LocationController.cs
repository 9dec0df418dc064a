/*
 * Declares a class with no fields and a constructor that does nothing.
 */
namespace Survival.UIController
{
    public class LocationController
    {

        /// <summary>
        /// Constructing an instance sets up no state.
        /// </summary>
        public LocationController()
        {

        }
    }
}
