/*
 * Six edition names as constants, valued zero to five in order.
 */
namespace ManagerServer
{
    public enum Edition
    {
        Server,
        Cloud,
        Local,
        Desktop,
        ManagerPersonal,
        Demo
    }
}
