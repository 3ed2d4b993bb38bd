/*
 * Keeps a stack of open menus. Each frame only the top menu is ticked, and it alone receives
 * Escape as its back button while it is interactable.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISystem : MonoSingleton<UISystem>
{
    public Stack<IMenuStackable> menusStack = default;
    public IMenuStackable MenuOnTop => menusStack.Count > 0 ? menusStack.Peek() : null;

    protected override void Init()
    {
        menusStack = new Stack<IMenuStackable>();
    }

    private void Update()
    {
        if (menusStack.Count == 0)
            return;

        var menu = menusStack.Peek();
        // A null entry on top is discarded and the rest of the frame skipped, so the menu beneath
        // is handled from the next frame.
        if (menu == null)
        {
            menusStack.Pop();
            return;
        }

        menu.Tick(Time.deltaTime);

        if (Input.GetKeyDown(KeyCode.Escape) && menu.IsInteractable)
        {
            menu.OnBackButtonClicked();
        }
    }

    public bool AddMenuToStack(IMenuStackable menu)
    {
        // A menu already anywhere in the stack is not pushed again, and false is returned.
        if (menusStack.Contains(menu))
            return false;

        menusStack.Push(menu);
        return true;
    }

    public bool RemoveMenuFromStack(IMenuStackable menu)
    {
        if (menusStack.Count == 0)
            return false;

        // Only the top menu can be removed; a menu lower down returns false and the stack stays
        // unchanged.
        if (menusStack.Peek() != menu)
            return false;

        menusStack.Pop();
        return true;
    }
}
