using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace WpfLayout.Blazor;


/// <summary>
/// Manages command bindings in a component tree.
/// <para>&#xa0;</para>
/// The idea is to tie command bindings to components.
/// <para>&#xa0;</para>
/// Each command binding is attached to a ICommandBindingContainer. In this
/// static tree, command bindings functions as event handlers. 
/// </summary>
public static class CommandBindingTree
{
    /// <summary>
    /// Logging enabled
    /// </summary>
    public static bool EnableLog = false;

    /// <summary>
    /// Command logging method
    /// </summary>
    /// <param name="message"></param>
    [Conditional("DEBUG")]
    static void Log(string message)
    {
        // Calls to Log are removed in non-DEBUG builds, so EnableLog only has an effect in debug
        // builds.
        if (EnableLog)
            Console.WriteLine("Command Binding - " + message);
    }

    /// <summary>
    /// Initializes the executed command handler and adds command binding to <paramref name="container"/>
    /// </summary>
    /// <param name="commandBinding"></param>
    /// <param name="container"></param>
    /// <exception cref="MissingMemberException"></exception>
    public static void InitAndAddHandler(CommandBinding commandBinding, ICommandBindingContainer container)
    {
        // The handler is found by name among public methods of the container's runtime type. An
        // overloaded name makes GetMethod throw AmbiguousMatchException.
        var containerType = container.GetType();
        var handler = containerType.GetMethod(commandBinding.Executed)
            ?? throw new MissingMemberException($"Command handler {commandBinding.Executed} not found in {containerType}");
        // The delegate is bound to the container, so the method must match the
        // ExecutedRoutedEventHandler signature.
        commandBinding.Handler
            = handler.CreateDelegate<ExecutedRoutedEventHandler>(container)
            ?? throw new MissingMemberException($"Command handler {commandBinding.Executed} is not a valid command handler in {containerType}");
        // The binding is added only after its Handler is assigned.
        container.CommandBindingList.Add(commandBinding);
    }

    /// <summary>
    /// Sends a command through the tree computing the sender and arguming the bound component
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="commandKey"></param>
    /// <param name="args"></param>
    public static void Trigger(object parent, string commandKey, ExecutedRoutedEventArgs args)
    {
        // When no binding matches up the tree, the command is silently dropped.
        var commandBinding = FindCommandBinding(parent, commandKey, out var sender);
        if (commandBinding != CommandBinding.Invalid)
            commandBinding.Handler(sender, args);
    }

    /// <summary>
    /// Gets the command binding for the specifien command key and returns the sender as an out parameter
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="commandKey"></param>
    /// <param name="sender"></param>
    /// <returns></returns>
    public static CommandBinding FindCommandBinding(object? parent, string commandKey, [NotNullWhen(true)] out object? sender)
    {
        // Pass-through types are checked before ICommandBindingContainer. An object that is also a
        // FrameworkElement, items content, panel content or popup part never has its own bindings
        // searched.
        if (parent is null)
        {
            sender = null;
            return CommandBinding.Invalid;
        }
        else if (parent is FrameworkElement frameworkElement)
            return FindCommandBinding(frameworkElement.Parent, commandKey, out sender);
        else if (parent is IItemsControlContent itemsControlContent)
            return FindCommandBinding(itemsControlContent.ParentControl, commandKey, out sender);
        else if (parent is IPanelContent panelContent)
            return FindCommandBinding(panelContent.ParentPanel, commandKey, out sender);
        else if (parent is PopupPart popupPart)
            return FindCommandBinding(popupPart.ParentPopupButton, commandKey, out sender);
        else if (parent is ICommandBindingContainer commandBindingContainer && TryFindCommandBinding(commandKey, commandBindingContainer.CommandBindingList, out var commandBinding))
        {
            sender = commandBindingContainer;
            return commandBinding;
        }
        else if (parent is ILayout layout)
            return FindCommandBinding(layout.Parent, commandKey, out sender);
        else if (parent is IDataTemplateHost dataTemplateHost)
            return FindCommandBinding(dataTemplateHost.Parent, commandKey, out sender);
        // Any other type ends the walk with no match.
        sender = null;
        return CommandBinding.Invalid;
    }

    /// <summary>
    /// Tries to find the node
    /// </summary>
    /// <param name="commandKey"></param>
    /// <param name="commandBindingList"></param>
    /// <param name="commandBinding"></param>
    /// <returns></returns>
    private static bool TryFindCommandBinding(string commandKey, List<CommandBinding> commandBindingList, out CommandBinding commandBinding)
    {
        // The first binding with the key wins, so later duplicates in the same list are never
        // used.
        commandBinding = CommandBinding.Invalid;
        foreach (var candidateCommandBinding in commandBindingList)
        {
            if (candidateCommandBinding.CommandKey == commandKey)
            {
                commandBinding = candidateCommandBinding;
                return true;
            }
        }
        return false;
    }
}
