/*
 * A mutable pair of double coordinates; the parameterless constructor leaves both x and y at zero.
 */
namespace OMN2.Grids
{
    public class Point
    {
        public double x
        {
            get;set;
        }
        public double y
        {
            get;set;
        }

        public Point()
        {

        }
        public Point(double aX, double aY)
        {
            x = aX;
            y = aY;
        }
     
    }
}
