using Config;

namespace GameCode.Data
{
    /// <summary>
    /// Values of EmployeeData.status, which holds the employee's current ActionType.
    /// </summary>
    public enum EmployeeStatus
    {
        InHotel = (int)ActionType.Work,
    }
}
