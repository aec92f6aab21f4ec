/*
 * Plain structs that each hold three double colour components and no behaviour.
 */
namespace Мозайкер
{
    public struct Lab
    {
        public double L, a, b;
    }

    public struct XYZ
    {
        public double X, Y, Z;
    }
}
