// Plain stand-in for Revit's API (host program, not to be had here): collectors and filters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // The document's elements are read when enumerated, so it may change between enumerations.
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) => this.document = document;

        // A plan sees the rooms of its level and the family instances placed in it; other views see
        // every element that is not a view, element type or level.
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            var view = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException("Not a view of this document.");
            var plan = view as ViewPlan;
            if (plan != null)
            {
                Where(e => (e is Architecture.Room && e.LevelId == plan.GenLevel.Id) || (e as FamilyInstance)?.OwnerViewId == viewId);
            }
            else
            {
                Where(e => !(e is View || e is ElementType || e is Level));
            }
        }

        private FilteredElementCollector Where(Func<Element, bool> f)
        {
            filters.Add(f);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.CategoryId == category);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesElement);
        public Element FirstElement() => this.FirstOrDefault();
        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => document.Elements.ToList().Where(e => filters.All(f => f(e))).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesElement(Element element);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule rule;

        public ElementParameterFilter(FilterRule rule) => this.rule = rule;

        public override bool PassesElement(Element element) => rule.Passes(element);
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameterId) => ParameterId = parameterId;

        internal ElementId ParameterId { get; }
    }

    public abstract class FilterNumericRuleEvaluator
    {
        internal abstract bool Evaluate(int value, int ruleValue);
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int value, int ruleValue) => value == ruleValue;
    }

    // Passes elements whose parameter of that built-in id holds an ElementId the evaluator accepts.
    public class FilterElementIdRule : FilterRule
    {
        private readonly ParameterValueProvider provider;
        private readonly FilterNumericRuleEvaluator evaluator;
        private readonly ElementId value;

        public FilterElementIdRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator, ElementId value)
        {
            this.provider = provider;
            this.evaluator = evaluator;
            this.value = value;
        }

        internal override bool Passes(Element element)
        {
            var id = element.get_Parameter((BuiltInParameter)provider.ParameterId.IntegerValue)?.Value as ElementId;
            return id != null && evaluator.Evaluate(id.IntegerValue, value.IntegerValue);
        }
    }
}
