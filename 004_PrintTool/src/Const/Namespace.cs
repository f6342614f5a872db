// RestAPINPS names this namespace in a using directive; nothing in it is used.
namespace PrintTool.Const
{
}
