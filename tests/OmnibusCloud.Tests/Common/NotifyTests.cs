using System.ComponentModel;
using ObneFen.Common.Abstract;
using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.ViewModels;
using Xunit;

namespace OmnibusCloud.Tests.Common;

public class NotifyTests
{
    private sealed class NotifyModel : ModelBase
    {
        [Notify] public string? Name { get; set; }

        [Notify] public int Count { get; private set; }

        public int Plain { get; set; }

        public void Bump() => Count++;

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE) => false;

        public override ModelBase Clone() => new NotifyModel();
    }

    private sealed class NotifyViewModel : ViewModelBase<object>
    {
        public NotifyViewModel() : base(new object())
        {
        }

        [Notify] public bool IsBusy { get; set; }
    }

    private static List<string?> Record(INotifyPropertyChanged source)
    {
        var names = new List<string?>();
        source.PropertyChanged += (_, e) => names.Add(e.PropertyName);
        return names;
    }

    [Fact]
    public void MarkedSettersRaisePropertyChangedOnModelsAndViewModels()
    {
        var model = new NotifyModel();
        var modelNames = Record(model);
        model.Name = "a";
        model.Bump();
        model.Plain = 3;

        var viewModel = new NotifyViewModel();
        var viewModelNames = Record(viewModel);
        viewModel.IsBusy = true;

        Assert.Equal(new[] { "Name", "Count" }, modelNames);
        Assert.Equal(new[] { "IsBusy" }, viewModelNames);
    }
}
