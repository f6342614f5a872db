// Namespaces that files name in a using directive but that supply nothing used.
namespace TalviTec.SymeDor.Subscription.Forms
{
}

namespace TalviTec.SymeDor.Subscription.Security.Authentication
{
}
