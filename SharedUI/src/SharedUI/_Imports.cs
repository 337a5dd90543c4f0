/*
 * Declares an empty `_Imports` component class in the SharedUI namespace.
 */
using Microsoft.AspNetCore.Components;

namespace SharedUI;

public class _Imports : ComponentBase
{
}
