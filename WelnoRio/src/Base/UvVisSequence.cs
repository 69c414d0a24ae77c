/*
 * Subtype of Sequence with static integer codes 0–3 named Sample, Reference, Absorption and Dark.
 */
namespace WelnoRio.Base
{
    public class UvVisSequence : Sequence
    {
        public UvVisSequence() : base()
        {


        }

        public static int Sample = 0;
        public static int Reference = 1;
        public static int Absorption = 2;
        public static int Dark = 3;
    }
}
