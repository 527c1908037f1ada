// The functions DataDash's components call through JS interop.

// StationLiveImage: shows the bytes as the image of the element with that id; an empty array clears it.
window.setImage = (id, bytes) => {
    const image = document.getElementById(id);
    if (!image) return;
    if (image.src.startsWith("blob:")) URL.revokeObjectURL(image.src);
    if (bytes.length > 0) image.src = URL.createObjectURL(new Blob([bytes]));
    else image.removeAttribute("src");
};

// RecipeList and LookupItemList: scrolls the list with that id back to its top.
window.scrollToTop = (id) => document.getElementById(id)?.scrollTo(0, 0);

// TagViewer: scrolls its table to the row at that index.
window.scrollMudTableToRow = (index) => {
    const container = document.querySelector(".mud-table-container");
    const row = container?.querySelectorAll("tbody tr")[index];
    if (container) container.scrollTop = row && index > 0 ? row.offsetTop : 0;
};
