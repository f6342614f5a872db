// InitializeSettingModel names this namespace in a using directive; nothing in it is used.
namespace PrintTool.Extensions
{
}
