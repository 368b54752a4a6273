// The Home page's device list: closing it hands keyboard focus back to the page.
window.talraTroMenu = {
  closeSidebar() {
    if (document.activeElement && document.activeElement.closest("aside")) document.activeElement.blur();
  },
  focusSidebar() {
    document.querySelector("aside")?.focus();
  }
};
