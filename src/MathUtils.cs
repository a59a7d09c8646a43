namespace GfxUI
{
    public static class MathUtils
    {
        /// <summary>Ordered choices of r out of n: n! / (n - r)!; 0 when r exceeds n.</summary>
        public static uint NumberOfPermutations(uint n, uint r)
        {
            if (r > n)
            {
                return 0;
            }
            uint result = 1;
            for (uint i = n - r + 1; i <= n; i++)
            {
                result *= i;
            }
            return result;
        }
    }
}
