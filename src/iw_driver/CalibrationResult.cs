/*
 * Plain holder of three public string fields, with no validation or logic.
 */
using System;

namespace com.dormetro.iw_driver
{
    public class CalibrationResult
    {
        public String resultImage1;
        public String resultImage2;
        public String resultQuality;
    }
};
