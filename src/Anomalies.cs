/*
 * Groups anomaly limits and probabilities into zone-level and segment-level public fields, kept as
 * plain serializable data with no behavior or validation of its own.
 */
using System;

 /// <summary>
 /// Inspector-edited anomaly settings for a zone.
 /// </summary>
 [Serializable]
    public class Anomalies
    {
        public bool hasAnomalies;
        public bool mixed;

        public int maxPerZone;
        public int probabilityPerZone;
        public int probabilityStepPerZone;

        public int minPerSeg;
        public int maxPerSeg;
        public int probabilityPerSeg;
        public int probabilityStepPerSeg;
        public int animRandomVicinity;
        public int animPathVicinity;
    }
