/*
 * Suggests a quality level from 0 to 5 by comparing a rough device score with thresholds that grow
 * with the screen's pixel count. CalculatedFillRate builds the score from shader level, processor
 * count and graphics memory. SuggestedQualityLevel returns the first level whose next baseline the
 * score does not exceed.
 */
using UnityEngine;

namespace Studio.Application.Utility
{
    public static class GraphicPerformanceUtility
    {
        public static int SuggestedQualityLevel()
        {
            var calculatedFillRate = CalculatedFillRate();

            var width = Screen.width;
            var height = Screen.height;
            // Example: 1920x1080 gives (2073600 + 120000) * 0.00003 ≈ 65.8, so the thresholds are
            // about 1974, 5265, 10529, 39485 and 63175.
            var fillRateSize = (width * height + 120000) * 0.00003f;

            // not sure if the values are valid on all kind of devices.
            var fillRateBaseLines = new float[] { 5f, 30f, 80f, 160f, 600f, 960f };

            Debug.Log(calculatedFillRate + ", " + fillRateSize * fillRateBaseLines[5]);

            var qualityLevel = 0;

            // Only baselines 1 to 5 are compared, and the loop ends at 5, so a score above every
            // threshold returns 5.
            for (; qualityLevel < 5; qualityLevel++)
            {
                // Example: a score of 18000 at 1080p passes 10529 but not 39485, giving level 3.
                if (calculatedFillRate <= fillRateSize * fillRateBaseLines[qualityLevel + 1])
                {
                    break;
                }
            }

            return qualityLevel;
        }

        private static int CalculatedFillRate()
        {
            // calculate a fill rate from
            // Graphics.Shader Level
            // Processor Count
            // Graphics Memory Size
            var calculatedFillRate = 0;

            switch (SystemInfo.graphicsShaderLevel)
            {
                case < 10:
                    calculatedFillRate = 1000;
                    break;
                case < 20:
                    calculatedFillRate = 1300;
                    break;
                case < 30:
                    calculatedFillRate = 2000;
                    break;
                default:
                    calculatedFillRate = 3000;
                    break;
            }

            // Example: shader level 50, 8 processors and 1024 MB of graphics memory give 3000 * 3
            // * 2 = 18000.
            if (SystemInfo.processorCount >= 6)
            {
                calculatedFillRate *= 3;
            }
            else if (SystemInfo.processorCount >= 3)
            {
                calculatedFillRate *= 2;
            }

            // Memory from 129 to 511 MB leaves the score unchanged.
            switch (SystemInfo.graphicsMemorySize)
            {
                case >= 512:
                    calculatedFillRate *= 2;
                    break;
                case <= 128:
                    calculatedFillRate /= 2;
                    break;
            }

            return calculatedFillRate;
        }
    }
}
