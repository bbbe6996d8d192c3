/*
 * Common base type letting cuboid and sphere obstacles share one list.
 */
namespace CuroboPathPlanner
{
    public abstract class Obstacle
    {
        protected Obstacle()
        {
        }
    }
}
