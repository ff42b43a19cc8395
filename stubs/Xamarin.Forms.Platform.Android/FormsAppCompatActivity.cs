// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a
// Xamarin.Forms application. LoadApplication makes it the current application, whose page is
// shown once the activity resumes; the activity's lifecycle sends the application start, sleep and resume as on Android
// (start on the first start after create, sleep on stop after pause, resume on restart); the
// back key goes to the page shown first.
using System;
using Android.App;
using Android.OS;
using XApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        enum State { None, Create, Start, Restart, Resume, Pause, Stop, Destroy }

        XApplication _application;
        State _previous;
        State _current;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(State.Create);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(State.Start);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(State.Restart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(State.Resume);
            if (_application != null)
                Platform.Show(_application);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(State.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(State.Stop);
        }

        protected override void OnDestroy()
        {
            SetState(State.Destroy);
            if (_application != null)
            {
                Unwatch(_application);
                Platform.Hide();
            }
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (_application != null && Platform.SendBackButtonPressed(_application))
                return;
            base.OnBackPressed();
        }

        protected void LoadApplication(XApplication application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            if (_application != null)
                Unwatch(_application);
            _application = application;
            XApplication.SetCurrentApplication(application);
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.DescendantAdded += OnApplicationChanged;
            application.DescendantRemoved += OnApplicationChanged;
            application.ModalPushed += OnApplicationChanged;
            application.ModalPopped += OnApplicationChanged;
            Platform.ShowSoon(application);
        }

        void Unwatch(XApplication application)
        {
            application.PropertyChanged -= OnApplicationPropertyChanged;
            application.DescendantAdded -= OnApplicationChanged;
            application.DescendantRemoved -= OnApplicationChanged;
            application.ModalPushed -= OnApplicationChanged;
            application.ModalPopped -= OnApplicationChanged;
        }

        void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(XApplication.MainPage))
                Platform.ShowSoon(_application);
        }

        void OnApplicationChanged(object sender, EventArgs e) => Platform.ShowSoon(_application);

        void SetState(State state)
        {
            _previous = _current;
            _current = state;
            if (_application == null)
                return;
            if (_previous == State.Create && _current == State.Start)
                _application.SendStart();
            else if (_previous == State.Stop && _current == State.Restart)
                _application.SendResume();
            else if (_previous == State.Pause && _current == State.Stop)
                _application.SendSleep();
        }
    }
}
