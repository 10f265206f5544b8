/*
 * Converts between a set of ten install and rollback flags and a single integer bit mask, in both
 * directions, and also produces the mask as a decimal string. Each flag owns one bit, from 0x1 to
 * 0x200. Converting an int to a state and back keeps only the low ten bits.
 */
namespace WiFiAPService
{
    internal class InstallState
    {
        public bool ServicePresent
        {
            get;
            set;
        }

        public bool BinariesPresent
        {
            get;
            set;
        }

        public bool RegPresent
        {
            get;
            set;
        }

        public bool BinariesInvalid
        {
            get;
            set;
        }

        public bool RegInvalid
        {
            get;
            set;
        }

        public bool RollbackReg
        {
            get;
            set;
        }

        public bool RollbackBins
        {
            get;
            set;
        }

        public bool RollbackShortcuts
        {
            get;
            set;
        }

        public bool RollbackService
        {
            get;
            set;
        }

        public bool RollbackNetConfig
        {
            get;
            set;
        }

        /// <summary>
        /// Each flag tests its own bit, so 5 sets ServicePresent and RegPresent. Bits above 0x200
        /// are ignored, so 0x401 yields only ServicePresent.
        /// </summary>
        public static implicit operator InstallState(int stateInt)
        {
            InstallState returnstate = new InstallState
                {
                    ServicePresent = (stateInt & 0x1) > 0,
                    BinariesPresent = (stateInt & 0x2) > 0,
                    RegPresent = (stateInt & 0x4) > 0,
					BinariesInvalid = (stateInt & 0x8) > 0,
					RegInvalid = (stateInt & 0x10) > 0,
					RollbackReg = (stateInt & 0x20) > 0,
					RollbackBins = (stateInt & 0x40) > 0,
					RollbackShortcuts = (stateInt & 0x80) > 0,
					RollbackService = (stateInt & 0x100) > 0,
					RollbackNetConfig = (stateInt & 0x200) > 0,
                };
            return returnstate;
        }

        /// <summary>
        /// Builds the mask by ORing in the bit of each flag that is set, using the same bit values
        /// as the int-to-state operator, so values 0 to 0x3FF round-trip unchanged. A null argument
        /// throws NullReferenceException on the first property read.
        /// </summary>
        public static implicit operator int(InstallState installState)
        {
            int returnint = installState.ServicePresent ? 0x1 : 0x0;
            returnint |= installState.BinariesPresent ? 0x2 : 0x0;
            returnint |= installState.RegPresent ? 0x4 : 0x0;
			returnint |= installState.BinariesInvalid ? 0x8 : 0x0;
			returnint |= installState.RegInvalid ? 0x10 : 0x0;
			returnint |= installState.RollbackReg ? 0x20 : 0x0;
			returnint |= installState.RollbackBins ? 0x40 : 0x0;
			returnint |= installState.RollbackShortcuts ? 0x80 : 0x0;
			returnint |= installState.RollbackService ? 0x100 : 0x0;
			returnint |= installState.RollbackNetConfig ? 0x200 : 0x0;
            return returnint;
        }

        /// <summary>
        /// Goes through the int operator, so a state with only RegPresent and RollbackReg set
        /// becomes "36" (0x4 plus 0x20).
        /// </summary>
        public static implicit operator string(InstallState installState)
        {
            return ((int)installState).ToString();
        }
    }
}
