/*
 * Carries a UserStartMove answer; a move proceeds unless a handler sets CanMove false.
 */
namespace Rennodex.Analytic31.CommonClasses
{
    public class UserStartMoveArgs
    {
        public UserStartMoveArgs()
        {
            CanMove = true;
        }

        public bool CanMove { get; set; }
    }
}
