/*
 * Holds integer x and y plus a size that is -1 when omitted.
 */
namespace com.dormetro.iw_driver
{
    class CalibrationPoint
    {
		public int x;
		public int y;
		public int size;
        public CalibrationPoint(int x1, int y1, int size1 = -1)
        {
            this.x = x1;
            this.y = y1;
			this.size = size1;
        }
    }
}
