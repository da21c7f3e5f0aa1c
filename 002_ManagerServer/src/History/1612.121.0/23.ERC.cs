namespace ManagerServer
{
}
