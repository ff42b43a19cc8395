/*
 * Plain row record for a list of places: a name and a position string, latitude and longitude as
 * doubles, and four further text columns, Col1 to Col4.
 */
namespace OMN3.ViewModels
{
    public class RowPlace
    {
        public string Name
        {
            get;
            set;
        }

        public string Position
        {
            get;
            set;
        }

        public double Lat
        {
            get;
            set;
        }

        public double Lon
        {
            get;
            set;
        }

        public string Col1
        {
            get;
            set;
        }
        public string Col2
        {
            get;
            set;
        }
        public string Col3
        {
            get;
            set;
        }
        public string Col4
        {
            get;
            set;
        }


    }
}
