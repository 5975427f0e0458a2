/*
 * Selects an active or passive query, stored as an int.
 */
namespace WiGigMsApiLogic
{
    public enum QueryTypeEnum : int
    {
        ActiveQuery = 0,
        PassiveQuery = 1
    }
}
