// Stand-in for DevExpress.DataAccess.ObjectBinding.ObjectDataSource (plain replacement, see README).
using System;
using DevExpress.Data.Filtering;

namespace DevExpress.DataAccess.ObjectBinding {
    public class ObjectDataSource : IDisposable {
        public string Name { get; set; }
        public object DataSource { get; set; }
        public event EventHandler Disposed;

        public void Dispose() {
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        // Criteria coming from the plain dashboard carry no wrappers: the visitor hands them back unchanged.
        public class NoWrapVisitor : ICriteriaVisitor<CriteriaOperator> {
            public CriteriaOperator Visit(BinaryOperator theOperator) => theOperator;
            public CriteriaOperator Visit(UnaryOperator theOperator) => theOperator;
            public CriteriaOperator Visit(GroupOperator theOperator) => theOperator;
            public CriteriaOperator Visit(InOperator theOperator) => theOperator;
            public CriteriaOperator Visit(BetweenOperator theOperator) => theOperator;
            public CriteriaOperator Visit(OperandValue theOperand) => theOperand;
            public CriteriaOperator Visit(OperandProperty theOperand) => theOperand;
            public CriteriaOperator Visit(FunctionOperator theOperator) => theOperator;
        }
    }
}
