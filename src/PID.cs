namespace abstractState
{
    /// <summary>
    /// One PID controller's gains and limits. The controller runs in the Elmo motor controller,
    /// which these values are sent to, so this class only holds them.
    /// </summary>
    public class PID
    {
        public double K;
        public double Ti;
        public double Td;
        public double Tf;
        public double Tt;
        public double B;
        public double uLow;
        public double uHigh;
        public double h;

        public PID(double K, double Ti, double Td, double Tf, double Tt, double B, double uLow, double uHigh, double h)
        {
            this.K = K;
            this.Ti = Ti;
            this.Td = Td;
            this.Tf = Tf;
            this.Tt = Tt;
            this.B = B;
            this.uLow = uLow;
            this.uHigh = uHigh;
            this.h = h;
        }
    }
}
