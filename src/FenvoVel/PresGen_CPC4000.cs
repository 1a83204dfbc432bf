/*
 * Adds nothing to PresGen_CPC; PressureGen calls PresGen_CPC directly for this type.
 */
namespace FenvoVel
{
    public class PresGen_CPC4000 : PresGen_CPC
    {
    }
}
