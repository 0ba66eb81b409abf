// Notifications: toastr.info / success / warning / error(message, title) show the message in the
// top right corner for four seconds.
var toastr = (function () {
  function show(kind) {
    return function (message, title) {
      var d = document.createElement('div');
      d.className = 'toast toast-' + kind;
      d.textContent = (title ? title + ': ' : '') + message;
      document.body.appendChild(d);
      setTimeout(function () { d.remove(); }, 4000);
    };
  }
  return { info: show('info'), success: show('success'), warning: show('warning'), error: show('error') };
})();
